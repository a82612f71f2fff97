/*
 * Kinetic model kinds numbered 0 to 4, each with display text in Description. FocusModel and
 * EpaModel attributes tag the models: SFO and DFOP carry both, FOMC and HS only FocusModel, and
 * IORE only EpaModel.
 */
using System.ComponentModel;

namespace Com.Norritor.Cake.CakeApp.Model
{
    public enum ModelType
    {
        [FocusModel]
        [EpaModel]
        [Description("Simple First Order (SFO)")]
        SFO = 0,
        [FocusModel]
        [Description("First Order Multiple Compartments (FOMC)")]
        FOMC = 1,
        [FocusModel]
        [EpaModel]
        [Description("Dual First Order in Parallel (DFOP)")]
        DFOP = 2,
        [FocusModel]
        [Description("Hockey Stick (HS)")]
        HS = 3,
        [EpaModel]
        [Description("Indeterminate Order Rate Equation (IORE)")]
        IORE = 4
    }
}

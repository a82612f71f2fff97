/*
 * Exposes what drawing needs of a compartment: its name, an exported name, a sink flag, its
 * metabolites and its flattened tree.
 */
using System.Collections.Generic;

namespace Com.Norritor.Cake.CakeApp.Model
{
    public interface IDrawableCompartment
    {
        string Name { get; }
        string ExportedName { get; set; }
        IEnumerable<IDrawableCompartment> DrawableFlattenedTree { get; }
        bool HasSink { get; set; }
        IEnumerable<IDrawableCompartment> DrawableMetabolites { get; }
    }
}

/*
 * Draws a topology image: a provider wraps an Image in a disposable ITopologyGraphics, which draws
 * compartments, their labels, arrows and sinks.
 */
using System;
using System.Drawing;

namespace Com.Norritor.Cake.CakeApp.Model.TopologyImage
{
    public interface ITopologyGraphicsProvider
    {
        ITopologyGraphics FromImage(Image image);
    }

    public interface ITopologyGraphics : IDisposable
    {
        void DrawCompartment(IDrawableCompartment compartment, bool isActive);
        void LabelCompartment(IDrawableCompartment compartment);
        void DrawCompartmentArrows(IDrawableCompartment compartment);
        void DrawSink(IDrawableCompartment compartment);
    }
}

/*
 * Base class for binding objects. It raises standard property-change notifications for UI data
 * binding, and a separate BecameDirty event when its data is changed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Com.Norritor.Cake.CakeApp.Model;
using Com.Norritor.Cake.CakeApp.Utilities;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;

namespace Com.Norritor.Cake.CakeApp.DataBinding
{
	public abstract class BaseBindings : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler BecameDirty;

		public void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public void NotifyMultiple(string[] propertyNames)
		{
			foreach (var propertyName in propertyNames) NotifyPropertyChanged(propertyName);
		}

		public virtual void UpdateAll()
		{
			// A null property name tells listeners that every property may have changed.
			NotifyPropertyChanged(null);
		}

		public virtual void Clear()
		{
		}

		public void Dirty()
		{
			// Raised only when Dirty is called; PropertyChanged notifications never raise it.
			BecameDirty?.Invoke(this, new EventArgs());
		}
	}
}

/*
 * Holds small static UI helpers for greying a colour, reading an enum value's Description
 * attribute, and matching a fit name to a data set name.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Com.Norritor.Cake.CakeApp.DataBinding;
using Com.Norritor.Cake.CakeApp.Execution;
using Com.Norritor.Cake.CakeApp.Model;
using Com.Norritor.Cake.CakeApp.UI.Forms;
using Com.Norritor.Cake.CakeApp.Utilities;
using Com.Norritor.Cake.CakeApp.Properties;

namespace Com.Norritor.Cake.CakeApp.UI
{
	public static class UIUtils
	{
		public const string SettingsSubPath = "/Norritor/CAKE";

		public static Color Greyify(Color c, bool addGrey)
		{
			if (!addGrey) return c;
			// Moves each channel halfway toward 192 using integer division: R 0 becomes 96 and R
			// 255 becomes 223.
			return Color.FromArgb(192 + ((c.R - 192) / 2), 192 + ((c.G - 192) / 2), 192 + ((c.B - 192) / 2));
		}

		public static string GetDescription(this IConvertible currentEnum)
		{
			// if you get nullref or invalidcast here then it is because you passed
			// an invalid value for the argument
			var attribute = (DescriptionAttribute) Attribute.GetCustomAttribute(currentEnum.GetType().GetField(currentEnum.ToString()), typeof(DescriptionAttribute));
			// Falls back to the value's ToString text when its field has no Description attribute.
			return attribute == null ? currentEnum.ToString() : attribute.Description;
		}

		public static bool FitMatchesDataSet(this string fitName, string dataSetName)
		{
			UniqueFitIdentifier uniqueFitId = new UniqueFitIdentifier(fitName);
			// A fit name whose parsed identifier has no data set never matches, whatever
			// dataSetName is.
			if (uniqueFitId.DataSet == null)
			{
				return false;
			}
			return dataSetName == uniqueFitId.DataSet;
		}
	}
}

/*
 * Builds one binding for each panel, for the fit runner, for files and for study options over a
 * shared data model. It forwards UpdateAll and Clear to every binding in the order they were
 * added. Each typed property looks its binding up by type with Single, so each type must appear
 * exactly once or the lookup throws.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Com.Norritor.Cake.CakeApp.DataBinding;
using Com.Norritor.Cake.CakeApp.Execution;
using Com.Norritor.Cake.CakeApp.Model;

namespace Com.Norritor.Cake.CakeApp.UI
{
	internal class UiBindings
	{
		private readonly IList<BaseBindings> bindings = new List<BaseBindings>();

		public UiBindings(Control threadContextControl, DataModel model, IDataPanel dataPanel)
		{
			bindings.Add(new ParameterPanelBindings(model));
			// Must be added before the data panel and fit summaries bindings, because their
			// constructors read the FitRunnerBindings property. Added later, Single would find
			// nothing and throw.
			bindings.Add(new FitRunnerBindings(new FitRunner(model, new ParameterEstimator()), threadContextControl));
			bindings.Add(new DataPanelBindings(model, dataPanel, FitRunnerBindings));
			bindings.Add(new PropertyPanelBindings(model));
			bindings.Add(new FileBindings());
			bindings.Add(new StudyOptionsBindings(model.StudyOptions));
			bindings.Add(new FitSummariesPanelBindings(model, FitRunnerBindings));
		}

		public DataPanelBindings DataPanelBindings => bindings.OfType<DataPanelBindings>().Single();
		public ParameterPanelBindings ParameterPanelBindings => bindings.OfType<ParameterPanelBindings>().Single();
		public PropertyPanelBindings PropertyPanelBindings => bindings.OfType<PropertyPanelBindings>().Single();
		public FitRunnerBindings FitRunnerBindings => bindings.OfType<FitRunnerBindings>().Single();
		public FileBindings FileBindings => bindings.OfType<FileBindings>().Single();
		public StudyOptionsBindings StudyOptionsBindings => bindings.OfType<StudyOptionsBindings>().Single();
		public FitSummariesPanelBindings FitSummariesPanelBindings => bindings.OfType<FitSummariesPanelBindings>().Single();

		public void UpdateAll()
		{
			// Bindings are updated in construction order.
			foreach (BaseBindings b in bindings)
			{
				b.UpdateAll();
			}
		}

		public void Clear()
		{
			foreach (BaseBindings b in bindings)
			{
				b.Clear();
			}
		}
	}
}

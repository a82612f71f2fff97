namespace Com.Norritor.Cake.CakeApp.Tests.Model.Reports
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Com.Norritor.Cake.CakeApp.DataBinding;
    using Com.Norritor.Cake.CakeApp.Execution;
    using Com.Norritor.Cake.CakeApp.Model;
    using Com.Norritor.Cake.CakeApp.Tests.Execution;

    /// <summary>
    /// Fit results the reports are made from, filled as a fit fills them: R's output fed line by
    /// line to a FitStep. The data set is six times of one study (Parent and A1).
    /// </summary>
    internal static class CapturedFits
    {
        /// <summary>
        /// R's output for a Parent (SFO) to A1 (SFO) fit, with the extra metabolite curves, captured from the program's R functions (plot table cut short).
        /// </summary>
        internal const string ParentA1 = @"<FIT IS STARTING>
Optimised parameters:
                 Estimate   Std.Error t.value   Pr(>t)  Lower90CI  Upper90CI  Lower95CI  Upper95CI 
Parent_0         101.0791   0.3336894  302.91 5.64e-16   100.4469   101.7113   100.2901   101.8682 
A1_0            0.1614247   0.3340528 0.48323    0.322 -0.4714646   0.794314 -0.6284847  0.9513341 
k_Parent        0.1006416 0.000800339  125.75 2.65e-13 0.09912531  0.1021579 0.09874911  0.1025341 
f_Parent_to_A1  0.4067456 0.009970813  40.794 6.93e-10  0.3878551  0.4256361  0.3831684  0.4303228 
k_A1           0.04260419 0.001470025  28.982 7.49e-09 0.03981912 0.04538927 0.03912814 0.04608025 

Parameter correlation:
                Parent_0      A1_0  k_Parent f_Parent_to_A1     k_A1 
Parent_0               1 -0.015301   0.56054       -0.26176 -0.11443 
A1_0           -0.015301         1 -0.027296       -0.63171  -0.3321 
k_Parent         0.56054 -0.027296         1       -0.30222 -0.20414 
f_Parent_to_A1  -0.26176  -0.63171  -0.30222              1  0.77695 
k_A1            -0.11443   -0.3321  -0.20414        0.77695        1 

Sum of squared residuals: 0.9912454
Residual standard error: 0.3763064 on 7 degrees of freedom

Chi2 error levels in percent:
         err.min n.optim df 
All data  1.9545       5  7 
Parent   0.32958       2  4 
A1         2.597       3  3 

Estimated disappearance times:
           DT50     DT90 
Parent 6.887282 22.87906 
A1     16.26946 54.04597 

Additional Stats:
            r2     eff 
all    0.99992 0.99991 
Parent 0.99998 0.99998 
A1     0.99767 0.99759 

Penalties:
 value 

Data:
   variable observed err predicted   residual 
0    Parent    101.2   1  101.0791  0.1208946 
3    Parent     74.6   1  74.73725 -0.1372469 
7    Parent     49.8   1  49.96947 -0.1694673 
14   Parent     24.9   1  24.70291  0.1970944 
28   Parent      6.3   1  6.037187  0.2628132 
56   Parent      0.5   1 0.3605853  0.1394147 
0        A1        0   1 0.1614247 -0.1614247 
3        A1     10.3   1  10.16777  0.1322303 
7        A1     17.9   1  17.78442  0.1155767 
14       A1     22.1   1  21.93106  0.1689417 
28       A1     16.8   1  17.41676 -0.6167623 
56       A1      6.9   1  6.320446   0.579554 


<PLOT MODEL START>
     time    Parent        A1 A1_DT1000_FFM1 A1_DT1000_FFM_DATA A1_DT_DATA_FFM1 
1       0  101.0791 0.1614247      0.1614247          0.1614247       0.1614247 
2    0.56  95.53992  2.383745       5.699466           2.413961        5.630639 
3    1.12  90.30428   4.43168       10.93187            4.54218        10.67099 
<PLOT MODEL END>
<FIT IS COMPLETE>";

        /// <summary>
        /// R's output for a Parent-only SFO fit, captured from the program's R functions (plot table cut short).
        /// </summary>
        internal const string ParentSfo = @"<FIT IS STARTING>
Optimised parameters:
          Estimate    Std.Error t.value   Pr(>t)  Lower90CI Upper90CI  Lower95CI Upper95CI 
Parent_0   101.052    0.1916362  527.31 3.88e-11   100.6434  101.4605   100.5199   101.584 
k_Parent 0.1005256 0.0004601168  218.48 1.32e-09 0.09954467 0.1015065 0.09924808 0.1018031 

Parameter correlation:
         Parent_0 k_Parent 
Parent_0        1  0.56164 
k_Parent  0.56164        1 

Sum of squared residuals: 0.1865806
Residual standard error: 0.2159749 on 4 degrees of freedom

Chi2 error levels in percent:
         err.min n.optim df 
All data 0.32701       2  4 
Parent   0.32701       2  4 

Estimated disappearance times:
           DT50     DT90 
Parent 6.895233 22.90547 

Additional Stats:
            r2     eff 
all    0.99998 0.99998 
Parent 0.99998 0.99998 

Penalties:
 value 

Data:
   variable observed err predicted   residual 
0    Parent    101.2   1   101.052  0.1480197 
3    Parent     74.6   1  74.74321 -0.1432076 
7    Parent     49.8   1  49.99665 -0.1966535 
14   Parent     24.9   1  24.73643  0.1635688 
28   Parent      6.3   1  6.055211  0.2447893 
56   Parent      0.5   1 0.3628388  0.1371612 


<PLOT MODEL START>
     time    Parent 
1       0   101.052 
2    0.56  95.52048 
3    1.12  90.29178 
<PLOT MODEL END>
<FIT IS COMPLETE>";

        /// <summary>
        /// R's output for the same data fitted with DFOP, captured from the program's R functions (plot table cut short).
        /// </summary>
        internal const string ParentDfop = @"<FIT IS STARTING>
Optimised parameters:
            Estimate   Std.Error t.value   Pr(>t)    Lower90CI Upper90CI   Lower95CI Upper95CI 
Parent_0    101.2044  0.07077812  1429.9 2.45e-07     100.9977   101.411    100.8998  101.5089 
k1_Parent  0.1444922  0.05099181  2.8336   0.0526 -0.004403165 0.2933875 -0.07490786 0.3638922 
k2_Parent 0.09448288 0.005837288  16.186   0.0019   0.07743808 0.1115277  0.06936705 0.1195987 
g_Parent   0.1551375   0.2478474 0.62594    0.298   -0.5685733 0.8788483  -0.9112638  1.221539 

Parameter correlation:
          Parent_0 k1_Parent k2_Parent g_Parent 
Parent_0         1   0.23915   0.18394 -0.20305 
k1_Parent  0.23915         1   0.98482  -0.9958 
k2_Parent  0.18394   0.98482         1 -0.99636 
g_Parent  -0.20305   -0.9958  -0.99636        1 

Sum of squared residuals: 0.010306
Residual standard error: 0.07178438 on 2 degrees of freedom

Chi2 error levels in percent:
          err.min n.optim df 
All data 0.096714       4  2 
Parent   0.096714       4  2 

Estimated disappearance times:
           DT50     DT90 
Parent 6.848979 23.17898 

Half Lives for Extra k values:
        k1_DT50 k2_DT50 
Parent 4.797126 7.33622 

Additional Stats:
       r2 eff 
all     1   1 
Parent  1   1 

Penalties:
 value 

Data:
   variable observed err predicted     residual 
0    Parent    101.2   1  101.2044 -0.004355868 
3    Parent     74.6   1  74.57781   0.02218734 
7    Parent     49.8   1  49.84198  -0.04198025 
14   Parent     24.9   1  24.85487   0.04512835 
28   Parent      6.3   1  6.342764  -0.04276395 
56   Parent      0.5   1 0.4354471   0.06455291 


<PLOT MODEL START>
     time    Parent 
1       0  101.2044 
2    0.56  95.57753 
3    1.12  90.27266 
<PLOT MODEL END>
<FIT IS COMPLETE>";

        /// <summary>
        /// R's output for the same data fitted with IORE, captured from the program's R functions (plot table cut short).
        /// </summary>
        internal const string ParentIore = @"<FIT IS STARTING>
Optimised parameters:
           Estimate   Std.Error t.value   Pr(>t)  Lower90CI  Upper90CI  Lower95CI  Upper95CI 
Parent_0   101.1918  0.05966162  1696.1 2.26e-10   101.0514   101.3322   101.0019   101.3817 
k_Parent 0.09189158 0.001244703  73.826 2.74e-06 0.08896234 0.09482081 0.08793038 0.09585278 
N          1.022542 0.003382279  302.32 3.99e-08   1.014582   1.030502   1.011778   1.033306 

Parameter correlation:
         Parent_0 k_Parent        N 
Parent_0        1 -0.29505   0.3482 
k_Parent -0.29505        1 -0.99513 
N          0.3482 -0.99513        1 

Sum of squared residuals: 0.01184969
Residual standard error: 0.06284822 on 3 degrees of freedom

Chi2 error levels in percent:
          err.min n.optim df 
All data 0.090805       3  3 
Parent   0.090805       3  3 

Estimated disappearance times:
          DT50     DT90 
Parent 6.85089 23.17713 

Representative Half Life for IORE: 6.977012

Additional Stats:
       r2 eff 
all     1   1 
Parent  1   1 

Penalties:
 value 

Data:
   variable observed err predicted     residual 
0    Parent    101.2   1  101.1918  0.008214653 
3    Parent     74.6   1  74.60109 -0.001092674 
7    Parent     49.8   1  49.84428  -0.04428331 
14   Parent     24.9   1   24.8266   0.07339574 
28   Parent      6.3   1   6.35954  -0.05954041 
56   Parent      0.5   1 0.4702004   0.02979956 


<PLOT MODEL START>
     time    Parent 
1       0  101.1918 
2    0.56  95.57876 
3    1.12  90.28371 
<PLOT MODEL END>
<FIT IS COMPLETE>";

        /// <summary>
        /// A model whose default topology is Parent with metabolite A1 (exported as M1).
        /// </summary>
        internal static DataModel ParentA1Model()
        {
            var model = new DataModel();
            model.StudyOptions.Name = "Soil study";
            model.StudyOptions.TimeUnits = "days";
            model.StudyOptions.MeasurementUnits = "%";
            model.DefaultTopology.ParentCompartments[0].AddMetabolite(new Compartment("A1", new CompModel(ModelType.SFO, false)));
            model.ComponentNameMap["Parent"] = "Parent";
            model.ComponentNameMap["A1"] = "M1";
            model.Data.Add(new DataSet(model) { Name = "Soil A" });
            return model;
        }

        /// <summary>
        /// Feeds R's output to a step of the compartment tree, every compartment fitted.
        /// </summary>
        internal static FitResults Results(DataModel model, Compartment root, string output, bool final = true, bool epa = false)
        {
            var step = new FitStep(root, root.FlattenedTree.ToDictionary(x => x.Name, x => FitState.FIT), epa) { Final = final };
            var controller = new RecordingRController();
            step.Fit(new Dictionary<string, double>(), model.Data[0], controller, new FitOptions(), model.ComponentNameMap, new FitStepOptions(false, false, null, null));
            controller.Reply(output);
            return step.Results;
        }

        /// <summary>
        /// The completed Parent (SFO) to A1 sequence, its one step final, in the model's fits.
        /// </summary>
        internal static CompletedFitSequence ParentA1Sequence(DataModel model)
        {
            var parent = model.DefaultTopology.ParentCompartments[0];
            var sequence = new CompletedFitSequence("Soil A (SFO)", model, 0, parent, new FitOptions(), "R version 4.2.2", "1.0 (Release)");
            sequence.Steps.Add(Results(model, parent, ParentA1));
            model.CompletedFits.Add(sequence);
            return sequence;
        }

        /// <summary>
        /// A parent-only fit of the Parent data with the given model, as a one-step sequence.
        /// </summary>
        internal static CompletedFitSequence ParentOnlySequence(DataModel model, ModelType type, bool epa = false)
        {
            var parent = new Compartment("Parent", new CompModel(type, true));
            var output = type == ModelType.SFO ? ParentSfo : type == ModelType.DFOP ? ParentDfop : ParentIore;
            var sequence = new CompletedFitSequence("Soil A (" + type + ")", model, 0, parent, new FitOptions(), "R version 4.2.2", "1.0 (Release)");
            sequence.Steps.Add(Results(model, parent, output, true, epa));
            return sequence;
        }
    
        /// <summary>
        /// The fit summaries panel's bindings for the model, as the main window joins them.
        /// </summary>
        internal static FitSummariesPanelBindings SummariesBindings(DataModel model)
        {
            return new FitSummariesPanelBindings(model, new FitRunnerBindings(new FitRunner(model, new ParameterEstimator()), new Control()));
        }

        /// <summary>
        /// Runs an export into a new temporary file and returns its path. The exports open the
        /// saved file with the desktop's handler afterwards; where there is none, that last step
        /// fails and the file is there all the same.
        /// </summary>
        internal static string ExportTo(string extension, Action<string> export)
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
            try
            {
                export(path);
            }
            catch (Win32Exception)
            {
            }

            return path;
        }
    }
}

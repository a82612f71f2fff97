/*
 * Optimiser choices OLS, IRLS and MCMC; OLS is the default value.
 */
namespace Com.Norritor.Cake.CakeApp.Model
{
    public enum OptimiserType
    {
        OLS, IRLS, MCMC
    }
}

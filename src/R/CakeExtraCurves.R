# The extra metabolite curves the reports can draw (FitCurveModel): for each metabolite, the model
# solved again with its DT50 set to 1000 (on k2 for DFOP) and/or its formation fractions set to 1.
# Columns are named <metabolite>_DT1000_FFM1, <metabolite>_DT1000_FFM_DATA and
# <metabolite>_DT_DATA_FFM1. Sourcing this file only defines functions.

# A matrix with one column per metabolite and curve at the given times (no columns for a parent on
# its own).
CakeExtraCurves <- function(model, parms, state, times, atol = 1e-6, useExtraSolver = FALSE, rtol = 1e-8)
{
    out <- matrix(numeric(0), length(times), 0)
    for (m in model$names[-1])
    {
        precursors <- Filter(function(comp) m %in% comp$to, model$compartments)
        if (length(precursors) == 0)
        {
            next
        }
        slow <- parms
        rate <- if (model$compartments[[m]]$type == "DFOP") paste0("k2_", m) else paste0("k_", m)
        slow[rate] <- log(2) / 1000
        curves <- list(DT1000_FFM1 = CakeFormedOnly(precursors, m, slow),
                       DT1000_FFM_DATA = slow,
                       DT_DATA_FFM1 = CakeFormedOnly(precursors, m, parms))
        for (curve in names(curves))
        {
            solved <- CakeSolve(model, curves[[curve]], state, times, atol, useExtraSolver, rtol)
            out <- cbind(out, matrix(solved[, m], ncol = 1, dimnames = list(NULL, paste0(m, "_", curve))))
        }
    }
    out
}

# The parameters with every fraction leaving the precursors of m set so that all of it forms m:
# 1 into m and 0 into the other metabolites (a fraction left out without a sink is 1 - the others).
CakeFormedOnly <- function(precursors, m, parms)
{
    for (comp in precursors)
    {
        fNames <- paste0("f_", comp$name, "_to_", comp$to)
        parms[intersect(fNames, names(parms))] <- 0
        parms[paste0("f_", comp$name, "_to_", m)] <- 1
    }
    parms
}

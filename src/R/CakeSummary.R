# The output the program parses: summary(fit, cov=TRUE) and its print method, the model curves
# (CakeDoPlot) and the result for fixed parameters (CakeNullPlot). Every table starts with its
# marker at column 0, then one header line, then one row per item, and ends with a blank line;
# rows are labelled with the internal compartment names; numbers use "." as decimal mark.
# Sourcing this file only defines functions.

# Numbers as single tokens: NA, NaN, Inf and -Inf as R writes them.
CakeNum <- function(x, digits = 7)
{
    trimws(formatC(as.numeric(x), digits = digits, format = "g", decimal.mark = "."))
}

# A p-value as one token; below 2e-16 it is "<2e-16".
CakePValue <- function(p)
{
    ifelse(!is.na(p) & p < 2e-16, "<2e-16", CakeNum(p, 3))
}

# Prints a marker line, a header with one token per column (after corner, the label column's own
# heading, when it has one), rows of a label and the columns, and the end text (a blank line).
CakeTable <- function(marker, header, labels, columns, end = "\n", corner = "")
{
    cat(marker, "\n", sep = "")
    labelWidth <- max(c(nchar(corner), nchar(labels)))
    widths <- mapply(function(h, col) max(c(nchar(h), nchar(col))), header, columns)
    cat(formatC(corner, width = -labelWidth), sprintf("%*s", widths, header), "\n")
    for (i in seq_along(labels))
    {
        cells <- mapply(function(col, w) sprintf("%*s", w, col[i]), columns, widths)
        cat(formatC(labels[i], width = -labelWidth), cells, "\n")
    }
    cat(end)
}

# The free items that belong to a compartment, for its chi-square degrees of freedom: its initial
# value, its kinetic parameters and the fractions that form it.
CakeCompartmentItems <- function(model, name)
{
    formed <- character(0)
    for (comp in model$compartments)
    {
        if (name %in% comp$to)
        {
            formed <- c(formed, paste0("f_", comp$name, "_to_", name))
        }
    }
    c(paste0(name, "_0"), CakeRateNames(model$compartments[[name]]), formed)
}

# Chi-square error level in percent: the smallest error at which the fit to the replicate means
# passes the chi-square test at 5%, sum((C - O)^2 / (err/100 * mean(O))^2) = qchisq(0.95, df).
CakeChi2 <- function(scaledSquares, df)
{
    if (df > 0) 100 * sqrt(scaledSquares / stats::qchisq(0.95, df)) else NaN
}

summary.CakeFit <- function(object, cov = FALSE, ...)
{
    fit <- object
    ctx <- fit$ctx
    model <- ctx$model
    obs <- ctx$obs
    predicted <- CakePredict(ctx, fit$parms, fit$state)
    residual <- obs$value - predicted

    # Chi-square on the means at each time, per compartment and for all data.
    chi2 <- NULL
    allSquares <- 0
    allMeans <- 0
    for (name in intersect(model$names, obs$name))
    {
        rows <- obs$name == name
        means <- tapply(obs$value[rows], obs$time[rows], mean)
        fitted <- tapply(predicted[rows], obs$time[rows], mean)
        squares <- sum((fitted - means)^2) / mean(means)^2
        nOptim <- sum(fit$ctx$free %in% CakeCompartmentItems(model, name))
        df <- length(means) - nOptim
        allSquares <- allSquares + squares
        allMeans <- allMeans + length(means)
        chi2 <- rbind(chi2, data.frame(err = CakeChi2(squares, df), n = nOptim, df = df, row.names = name))
    }
    nAll <- length(fit$par)
    chi2 <- rbind(data.frame(err = CakeChi2(allSquares, allMeans - nAll), n = nAll, df = allMeans - nAll,
                             row.names = "All data"), chi2)

    # Disappearance times of every compartment, and the k1/k2 half-lives of DFOP and HS ones.
    dt <- NULL
    halfLives <- NULL
    for (comp in model$compartments)
    {
        kin <- CakeKinetics(comp, fit$parms)
        dt <- rbind(dt, data.frame(DT50 = NA, DT90 = NA, row.names = comp$name))
        dt[comp$name, ] <- CakeDisappearanceTimes(comp, kin, fit$state[[comp$name]])
        if (comp$type %in% c("DFOP", "HS"))
        {
            halfLives <- rbind(halfLives, data.frame(k1 = log(2) / kin$k1, k2 = log(2) / kin$k2, row.names = comp$name))
        }
    }
    parentType <- model$compartments[[1]]$type

    # r-squared of observed against predicted and model efficiency, for all data and each compartment.
    additional <- NULL
    for (name in c("all", intersect(model$names, obs$name)))
    {
        rows <- if (name == "all") rep(TRUE, nrow(obs)) else obs$name == name
        o <- obs$value[rows]
        p <- predicted[rows]
        r2 <- if (length(o) > 1) suppressWarnings(stats::cor(o, p)^2) else NaN
        additional <- rbind(additional, data.frame(r2 = r2, eff = 1 - sum((o - p)^2) / sum((o - mean(o))^2),
                                                   row.names = name))
    }

    structure(list(method = fit$method, stats = fit$stats,
                   correlation = if (isTRUE(cov) && length(fit$par) > 0) suppressWarnings(stats::cov2cor(fit$covariance)) else NULL,
                   ssr = fit$ssr, df = fit$df, chi2 = chi2, dt = dt, halfLives = halfLives,
                   fomcHalfLife = if (parentType == "FOMC") dt[1, "DT90"] / 3.32 else NULL,
                   ioreHalfLife = if (parentType == "IORE") dt[1, "DT90"] / log2(10) else NULL,
                   additional = additional, penalties = fit$penalties,
                   data = data.frame(time = obs$time, name = obs$name, observed = obs$value,
                                     err = ctx$sigma[obs$name], predicted = predicted, residual = residual)),
              class = "summary.CakeFit")
}

print.summary.CakeFit <- function(x, ...)
{
    cat("\n")
    s <- x$stats
    CakeTable("Optimised parameters:",
              c("Estimate", "Std.Error", "t.value", "Pr(>t)", "Lower90CI", "Upper90CI", "Lower95CI", "Upper95CI"),
              rownames(s),
              list(CakeNum(s$est), CakeNum(s$se), CakeNum(s$t, 5), CakePValue(s$p),
                   CakeNum(s$lower90), CakeNum(s$upper90), CakeNum(s$lower95), CakeNum(s$upper95)))
    if (!is.null(x$correlation))
    {
        CakeTable("Parameter correlation:", colnames(x$correlation), rownames(x$correlation),
                  lapply(seq_len(ncol(x$correlation)), function(j) CakeNum(x$correlation[, j], 5)))
    }
    cat("Sum of squared residuals: ", CakeNum(x$ssr), "\n", sep = "")
    cat("Residual standard error: ", CakeNum(sqrt(x$ssr / x$df)), " on ", x$df, " degrees of freedom\n\n", sep = "")
    CakeTable("Chi2 error levels in percent:", c("err.min", "n.optim", "df"), rownames(x$chi2),
              list(CakeNum(x$chi2$err, 5), x$chi2$n, x$chi2$df))
    CakeTable("Estimated disappearance times:", c("DT50", "DT90"), rownames(x$dt),
              list(CakeNum(x$dt$DT50), CakeNum(x$dt$DT90)))
    if (!is.null(x$halfLives))
    {
        CakeTable("Half Lives for Extra k values:", c("k1_DT50", "k2_DT50"), rownames(x$halfLives),
                  list(CakeNum(x$halfLives$k1), CakeNum(x$halfLives$k2)))
    }
    if (!is.null(x$fomcHalfLife))
    {
        cat("Back-calculated Half Life for FOMC: ", CakeNum(x$fomcHalfLife), "\n\n", sep = "")
    }
    if (!is.null(x$ioreHalfLife))
    {
        cat("Representative Half Life for IORE: ", CakeNum(x$ioreHalfLife), "\n\n", sep = "")
    }
    CakeTable("Additional Stats:", c("r2", "eff"), rownames(x$additional),
              list(CakeNum(x$additional$r2, 5), CakeNum(x$additional$eff, 5)))
    CakeTable("Penalties:", "value", names(x$penalties), list(CakeNum(x$penalties)))
    d <- x$data
    CakeTable("Data:", c("variable", "observed", "err", "predicted", "residual"), CakeNum(d$time),
              list(d$name, CakeNum(d$observed), CakeNum(d$err, 5), CakeNum(d$predicted), CakeNum(d$residual)),
              corner = "time")
    invisible(x)
}

# Prints the model curves of every compartment, then the extra metabolite curves (CakeExtraCurves),
# from 0 to the last observation between <PLOT MODEL START> and <PLOT MODEL END>.
CakeDoPlot <- function(fit)
{
    ctx <- fit$ctx
    end <- max(c(ctx$obs$time, 0))
    if (end <= 0)
    {
        end <- 1
    }
    times <- sort(unique(c(seq(0, end, length.out = 101), ctx$obs$time)))
    curves <- CakeSolve(ctx$model, fit$parms, fit$state, times, ctx$atol, ctx$useExtraSolver, ctx$rtol)
    curves <- cbind(curves, CakeExtraCurves(ctx$model, fit$parms, fit$state, times, ctx$atol, ctx$useExtraSolver, ctx$rtol))
    CakeTable("<PLOT MODEL START>", c("time", colnames(curves)), as.character(seq_along(times)),
              c(list(CakeNum(times)), lapply(seq_len(ncol(curves)), function(j) CakeNum(curves[, j]))),
              "<PLOT MODEL END>\n")
    invisible(NULL)
}

# The result for parameters that are all fixed: the summary sections and the model curves for
# the given values, without fitting.
CakeNullPlot <- function(model, parms.ini, state.ini, observed, atol = 1e-6, useExtraSolver = FALSE)
{
    ctx <- CakeSetup(model, observed, parms.ini, state.ini, fixed_parms = names(parms.ini),
                     fixed_initials = model$names, atol = atol, useExtraSolver = useExtraSolver)
    fit <- CakeFinish(ctx, numeric(0), "fixed")
    print(summary(fit, cov = TRUE))
    cat("\n")
    CakeDoPlot(fit)
}

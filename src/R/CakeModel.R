# The kinetic model the fit functions work on: compartments, their kinetics, formation fractions
# and sinks, and the closed-form and ODE solutions. Sourcing this file only defines functions.

# Builds the model from one named list per compartment, parent first, as ModelToR writes it:
# CakeModel(Parent=list(type="SFO", to=c("A1","B1"), sink=TRUE), A1=list(type="SFO", sink=TRUE)).
# type is SFO, FOMC, DFOP, HS or IORE for the parent, SFO or DFOP for a metabolite; to names the
# metabolites the compartment forms; without a sink the last metabolite's fraction is 1 - the others.
CakeModel <- function(...)
{
    spec <- list(...)
    compNames <- names(spec)
    if (length(spec) == 0 || is.null(compNames) || any(compNames == ""))
    {
        stop("CakeModel needs one named list per compartment", call. = FALSE)
    }
    compartments <- list()
    for (name in compNames)
    {
        s <- spec[[name]]
        type <- toupper(as.character(s$type))
        if (length(type) != 1 || !(type %in% c("SFO", "FOMC", "DFOP", "HS", "IORE")))
        {
            stop("Unknown kinetic model for compartment ", name, call. = FALSE)
        }
        if (name != compNames[1] && !(type %in% c("SFO", "DFOP")))
        {
            stop("Metabolite ", name, " must be SFO or DFOP, not ", type, call. = FALSE)
        }
        to <- if (is.null(s$to)) character(0) else as.character(s$to)
        unknown <- setdiff(to, compNames)
        if (length(unknown) > 0)
        {
            stop("Compartment ", name, " forms unknown compartment(s) ", paste(unknown, collapse = ", "), call. = FALSE)
        }
        compartments[[name]] <- list(name = name, type = type, to = to,
                                     sink = if (is.null(s$sink)) TRUE else isTRUE(s$sink))
    }
    structure(list(compartments = compartments, names = compNames), class = "CakeModel")
}

# Names of a compartment's kinetic parameters as params.ini holds them.
CakeRateNames <- function(comp)
{
    n <- comp$name
    switch(comp$type,
           SFO = paste0("k_", n),
           FOMC = c("alpha", "beta"),
           DFOP = paste0(c("k1_", "k2_", "g_"), n),
           HS = c("k1", "k2", "tb"),
           IORE = c(paste0("k_", n), "N"))
}

# A compartment's kinetic parameters under their generic names (k, alpha, beta, k1, k2, g, tb, N).
CakeKinetics <- function(comp, parms)
{
    rateNames <- CakeRateNames(comp)
    missing <- rateNames[!(rateNames %in% names(parms))]
    if (length(missing) > 0)
    {
        stop("Missing parameter(s) ", paste(missing, collapse = ", "), " for ", comp$name, call. = FALSE)
    }
    v <- as.list(parms[rateNames])
    names(v) <- switch(comp$type,
                       SFO = "k",
                       FOMC = c("alpha", "beta"),
                       DFOP = c("k1", "k2", "g"),
                       HS = c("k1", "k2", "tb"),
                       IORE = c("k", "N"))
    v
}

# Formation fractions per compartment: a named vector over its metabolites. A compartment without a
# sink gets its last fraction as 1 - the others.
CakeFractions <- function(model, parms)
{
    result <- list()
    for (comp in model$compartments)
    {
        to <- comp$to
        if (length(to) == 0)
        {
            next
        }
        fNames <- paste0("f_", comp$name, "_to_", to)
        explicit <- if (comp$sink) seq_along(to) else seq_len(length(to) - 1)
        missing <- fNames[explicit][!(fNames[explicit] %in% names(parms))]
        if (length(missing) > 0)
        {
            stop("Missing formation fraction(s) ", paste(missing, collapse = ", "), call. = FALSE)
        }
        f <- numeric(length(to))
        f[explicit] <- parms[fNames[explicit]]
        if (!comp$sink)
        {
            f[length(to)] <- 1 - sum(f[explicit])
        }
        names(f) <- to
        result[[comp$name]] <- f
    }
    result
}

# Penalties for formation fractions that are given explicitly and sum to more than 1: FF_<C> is
# 1000 times the excess, so the report's value/10 is the excess in percent. With all = TRUE every
# compartment with explicit fractions has an entry (0 when within 1), so the optimiser always sees
# the same number of residuals.
CakePenalties <- function(model, parms, all = FALSE)
{
    result <- numeric(0)
    for (comp in model$compartments)
    {
        fNames <- intersect(sprintf("f_%s_to_%s", comp$name, comp$to), names(parms))
        excess <- sum(parms[fNames]) - 1
        if (length(fNames) > 0 && (all || (is.finite(excess) && excess > 1e-12)))
        {
            result[paste0("FF_", comp$name)] <- 1000 * max(excess, 0)
        }
    }
    result
}

# Closed-form amount left at times t of a compartment starting at C0 with no inflow.
CakeDecline <- function(type, kin, C0, t)
{
    switch(type,
           SFO = C0 * exp(-kin$k * t),
           FOMC = C0 / (t / kin$beta + 1)^kin$alpha,
           DFOP = C0 * (kin$g * exp(-kin$k1 * t) + (1 - kin$g) * exp(-kin$k2 * t)),
           HS = ifelse(t <= kin$tb, C0 * exp(-kin$k1 * t), C0 * exp(-kin$k1 * kin$tb - kin$k2 * (t - kin$tb))),
           IORE = {
               # C = C0 (1 - u)^(1 / (1 - N)) with u = (1 - N) k t C0^(N - 1), kept accurate near N = 1.
               if (kin$N == 1)
               {
                   C0 * exp(-kin$k * t)
               }
               else
               {
                   u <- (1 - kin$N) * kin$k * t * C0^(kin$N - 1)
                   ifelse(u < 1, C0 * exp(log1p(-pmin(u, 1)) / (1 - kin$N)), 0)
               }
           })
}

# Amounts of every compartment at the given times: a matrix with one column per compartment. A
# parent on its own uses the closed form; otherwise deSolve integrates the ODEs with lsoda, or with
# radau when useExtraSolver is TRUE. A DFOP metabolite is two pools (g into the fast one).
CakeSolve <- function(model, parms, state, times, atol = 1e-6, useExtraSolver = FALSE, rtol = 1e-8)
{
    comps <- model$compartments
    kin <- lapply(comps, CakeKinetics, parms = parms)
    out <- matrix(NaN, length(times), length(comps), dimnames = list(NULL, names(comps)))
    if (length(comps) == 1)
    {
        out[, 1] <- CakeDecline(comps[[1]]$type, kin[[1]], state[[comps[[1]]$name]], times)
        return(out)
    }

    fractions <- CakeFractions(model, parms)
    pools <- list()
    y0 <- numeric(0)
    for (comp in comps)
    {
        C0 <- state[[comp$name]]
        if (comp$type == "DFOP")
        {
            g <- kin[[comp$name]]$g
            pools[[comp$name]] <- length(y0) + 1:2
            y0 <- c(y0, C0 * g, C0 * (1 - g))
        }
        else
        {
            pools[[comp$name]] <- length(y0) + 1
            y0 <- c(y0, C0)
        }
    }

    rhs <- function(t, y, p)
    {
        dy <- numeric(length(y))
        for (comp in comps)
        {
            k <- kin[[comp$name]]
            ix <- pools[[comp$name]]
            loss <- switch(comp$type,
                           SFO = k$k * y[ix],
                           FOMC = k$alpha / (k$beta + t) * y[ix],
                           DFOP = c(k$k1, k$k2) * y[ix],
                           HS = (if (t < k$tb) k$k1 else k$k2) * y[ix],
                           IORE = k$k * max(y[ix], 0)^k$N)
            dy[ix] <- dy[ix] - loss
            for (m in comp$to)
            {
                jx <- pools[[m]]
                inflow <- fractions[[comp$name]][[m]] * sum(loss)
                dy[jx] <- dy[jx] + if (length(jx) == 2) inflow * c(kin[[m]]$g, 1 - kin[[m]]$g) else inflow
            }
        }
        list(dy)
    }

    solver <- if (isTRUE(useExtraSolver)) deSolve::radau else deSolve::lsoda
    run <- function(start, tt)
    {
        if (length(tt) == 1)
        {
            return(matrix(start, 1))
        }
        res <- tryCatch(suppressWarnings(solver(y = start, times = tt, func = rhs, parms = NULL,
                                                atol = atol, rtol = rtol)),
                        error = function(e) NULL)
        if (is.null(res) || nrow(res) != length(tt))
        {
            return(matrix(NaN, length(tt), length(start)))
        }
        res[, -1, drop = FALSE]
    }

    # The hockey stick's rate jumps at tb, so the integration restarts there.
    tt <- sort(unique(c(0, times)))
    tb <- if (comps[[1]]$type == "HS") kin[[1]]$tb else NA
    if (!is.na(tb) && tb > 0 && tb < max(tt))
    {
        first <- run(y0, c(tt[tt < tb], tb))
        second <- run(first[nrow(first), ], c(tb, tt[tt > tb]))
        y <- rbind(first[-nrow(first), , drop = FALSE], if (any(tt == tb)) second else second[-1, , drop = FALSE])
    }
    else
    {
        y <- run(y0, tt)
    }

    rows <- match(times, tt)
    for (comp in comps)
    {
        out[, comp$name] <- rowSums(y[rows, pools[[comp$name]], drop = FALSE])
    }
    out
}

# DT50 and DT90 of a compartment from its own kinetics (a metabolite as if it declined on its own;
# IORE depends on the starting amount C0).
CakeDisappearanceTimes <- function(comp, kin, C0)
{
    left <- c(0.5, 0.1)
    switch(comp$type,
           SFO = log(1 / left) / kin$k,
           FOMC = kin$beta * ((1 / left)^(1 / kin$alpha) - 1),
           DFOP = sapply(left, function(p) CakeFindTime(function(t) CakeDecline("DFOP", kin, 1, t), p)),
           HS = ifelse(kin$k1 * kin$tb >= log(1 / left),
                       log(1 / left) / kin$k1,
                       kin$tb + (log(1 / left) - kin$k1 * kin$tb) / kin$k2),
           IORE = if (kin$N == 1) log(1 / left) / kin$k
                  else -expm1((1 - kin$N) * log(left)) * C0^(1 - kin$N) / ((1 - kin$N) * kin$k))
}

# The time at which a decreasing curve fn (1 at t = 0) falls to p; Inf when it never does.
CakeFindTime <- function(fn, p)
{
    hi <- 1
    repeat
    {
        v <- fn(hi)
        if (is.na(v))
        {
            return(NaN)
        }
        if (v <= p)
        {
            break
        }
        hi <- hi * 2
        if (hi > 1e300)
        {
            return(Inf)
        }
    }
    stats::uniroot(function(t) fn(t) - p, c(0, hi), tol = hi * 1e-12)$root
}

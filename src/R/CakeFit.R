# The three fits (OLS, IRLS, MCMC) the program calls, and what they share: the free parameters,
# the weighted residuals, the bounded Levenberg-Marquardt optimiser (minpack.lm) and the
# statistics of the fitted parameters. Sourcing this file only defines functions.

# Collects what a fit needs. Free items are the states not in fixed_initials, named <C>_0, then
# the parameters not in fixed_parms; their bounds come from lower/upper, where a state is named
# <C>_0 or plainly <C>.
CakeSetup <- function(model, observed, parms.ini, state.ini, lower = NULL, upper = NULL,
                      fixed_parms = NULL, fixed_initials = NULL, atol = 1e-6, useExtraSolver = FALSE)
{
    if (!inherits(model, "CakeModel"))
    {
        stop("model must be made by CakeModel()", call. = FALSE)
    }
    obs <- data.frame(name = character(0), time = numeric(0), value = numeric(0), stringsAsFactors = FALSE)
    if (!is.null(observed) && nrow(observed) > 0)
    {
        obs <- data.frame(name = as.character(observed$name), time = as.numeric(observed$time),
                          value = as.numeric(observed$value), stringsAsFactors = FALSE)
        obs <- obs[obs$name %in% model$names & !is.na(obs$time) & !is.na(obs$value), , drop = FALSE]
    }
    parms <- if (is.null(parms.ini)) numeric(0) else unlist(parms.ini)
    state <- stats::setNames(numeric(length(model$names)), model$names)
    given <- intersect(names(state.ini), model$names)
    state[given] <- unlist(state.ini)[given]

    freeStates <- setdiff(model$names, fixed_initials)
    freeParms <- setdiff(names(parms), fixed_parms)
    free <- c(sprintf("%s_0", freeStates), freeParms)
    isState <- c(rep(TRUE, length(freeStates)), rep(FALSE, length(freeParms)))
    bound <- function(b, default)
    {
        v <- rep(default, length(free))
        for (i in seq_along(free))
        {
            keys <- if (isState[i]) c(free[i], sub("_0$", "", free[i])) else free[i]
            hit <- keys[keys %in% names(b)]
            if (length(hit) > 0)
            {
                v[i] <- b[[hit[1]]]
            }
        }
        stats::setNames(v, free)
    }
    lo <- bound(lower, -Inf)
    up <- bound(upper, Inf)
    start <- stats::setNames(c(state[freeStates], parms[freeParms]), free)
    start <- pmin(pmax(start, lo), up)

    times <- sort(unique(c(0, obs$time)))
    env <- new.env()
    env$calls <- 0
    env$best <- Inf
    env$quiet <- FALSE
    list(model = model, obs = obs, parms = parms, state = state, free = free, isState = isState,
         stateOf = freeStates, start = start, lower = lo, upper = up, atol = atol,
         useExtraSolver = isTRUE(useExtraSolver), rtol = 1e-8,
         sigma = stats::setNames(rep(1, length(model$names)), model$names),
         times = times, row = match(obs$time, times), col = match(obs$name, model$names), env = env)
}

# The full parameter and state vectors for a vector of free values.
CakeExpand <- function(ctx, theta)
{
    parms <- ctx$parms
    state <- ctx$state
    if (length(theta) > 0)
    {
        state[ctx$stateOf] <- theta[ctx$isState]
        parms[ctx$free[!ctx$isState]] <- theta[!ctx$isState]
    }
    list(parms = parms, state = state)
}

# Predicted values at every observation.
CakePredict <- function(ctx, parms, state)
{
    sol <- CakeSolve(ctx$model, parms, state, ctx$times, ctx$atol, ctx$useExtraSolver, ctx$rtol)
    sol[cbind(ctx$row, ctx$col)]
}

# Residuals (observed - predicted) divided by each compartment's error standard deviation, then
# the formation-fraction penalties.
CakeResiduals <- function(ctx, theta, penalties = TRUE)
{
    v <- CakeExpand(ctx, theta)
    r <- (ctx$obs$value - CakePredict(ctx, v$parms, v$state)) / ctx$sigma[ctx$obs$name]
    r[!is.finite(r)] <- 1e10
    if (penalties) c(r, CakePenalties(ctx$model, v$parms, all = TRUE)) else r
}

# Fits the free values by bounded Levenberg-Marquardt from theta, at most maxiter iterations,
# printing "Model cost at call  N : cost" each time the cost improves.
CakeOptimise <- function(ctx, theta, maxiter)
{
    if (length(theta) == 0 || nrow(ctx$obs) == 0)
    {
        return(theta)
    }
    env <- ctx$env
    env$best <- Inf
    fn <- function(p)
    {
        r <- CakeResiduals(ctx, p)
        env$calls <- env$calls + 1
        cost <- sum(r^2)
        if (cost < env$best)
        {
            env$best <- cost
            if (!env$quiet)
            {
                cat(sprintf("Model cost at call  %d : %s\n", env$calls, CakeNum(cost)))
            }
        }
        r
    }
    # Forward differences need a larger step when the ODE solver's error is in the residuals.
    epsfcn <- if (length(ctx$model$names) > 1) 1e-10 else 0
    res <- minpack.lm::nls.lm(par = theta, lower = ctx$lower, upper = ctx$upper, fn = fn,
                              control = minpack.lm::nls.lm.control(maxiter = max(1, min(maxiter, 1024)),
                                                                   maxfev = 1000000L, epsfcn = epsfcn))
    stats::setNames(unlist(res$par), ctx$free)
}

CakeMaxIter <- function(control)
{
    if (is.null(control$maxiter)) 100 else control$maxiter
}

# Each compartment's error standard deviation: the root mean square of its unweighted residuals.
CakeErrorSd <- function(ctx, theta)
{
    ctx$sigma[] <- 1
    r <- CakeResiduals(ctx, theta, penalties = FALSE)
    sigma <- ctx$sigma
    for (n in unique(ctx$obs$name))
    {
        sigma[n] <- sqrt(max(mean(r[ctx$obs$name == n]^2), 1e-20))
    }
    sigma
}

# Jacobian of the weighted residuals by central differences (one-sided at a bound), with the ODE
# solved more tightly than in the fit.
CakeJacobian <- function(ctx, theta)
{
    ctx$rtol <- 1e-10
    ctx$atol <- min(ctx$atol, 1e-10)
    f <- function(th) CakeResiduals(ctx, th, penalties = FALSE)
    r0 <- f(theta)
    J <- matrix(NaN, length(r0), length(theta))
    for (j in seq_along(theta))
    {
        h <- 1e-5 * max(abs(theta[j]), 1e-4)
        up <- theta
        up[j] <- up[j] + h
        dn <- theta
        dn[j] <- dn[j] - h
        canUp <- up[j] <= ctx$upper[j]
        canDown <- dn[j] >= ctx$lower[j]
        if (canUp && canDown)
        {
            J[, j] <- (f(up) - f(dn)) / (2 * h)
        }
        else if (canUp)
        {
            J[, j] <- (f(up) - r0) / h
        }
        else if (canDown)
        {
            J[, j] <- (r0 - f(dn)) / h
        }
    }
    J
}

# The fit result at theta: full parameters, sum of squares, degrees of freedom, and per free item
# estimate, standard error, t value, one-sided p-value and 90%/95% confidence limits from the
# covariance s^2 (J'J)^-1.
CakeFinish <- function(ctx, theta, method)
{
    v <- CakeExpand(ctx, theta)
    r <- CakeResiduals(ctx, theta, penalties = FALSE)
    penalties <- CakePenalties(ctx$model, v$parms)
    p <- length(theta)
    df <- nrow(ctx$obs) - p
    covariance <- NULL
    se <- numeric(0)
    if (p > 0)
    {
        J <- CakeJacobian(ctx, theta)
        unscaled <- tryCatch(solve(crossprod(J)), error = function(e) matrix(NaN, p, p))
        covariance <- unscaled * (if (df > 0) sum(r^2) / df else NaN)
        dimnames(covariance) <- list(ctx$free, ctx$free)
        se <- suppressWarnings(sqrt(diag(covariance)))
    }
    fit <- structure(list(ctx = ctx, method = method, par = theta, parms = v$parms, state = v$state,
                          covariance = covariance, ssr = sum(r^2) + sum(penalties^2), df = df,
                          penalties = penalties),
                     class = "CakeFit")
    fit$stats <- CakeParameterStats(theta, se, df)
    fit
}

CakeParameterStats <- function(est, se, df)
{
    t <- est / se
    q <- if (df > 0) stats::qt(c(0.95, 0.975), df) else c(NaN, NaN)
    data.frame(est = est, se = se, t = t,
               p = if (df > 0) stats::pt(t, df, lower.tail = FALSE) else rep(NaN, length(est)),
               lower90 = est - q[1] * se, upper90 = est + q[1] * se,
               lower95 = est - q[2] * se, upper95 = est + q[2] * se,
               row.names = names(est))
}

# Ordinary least squares.
CakeOlsFit <- function(model, observed, parms.ini, state.ini, lower = NULL, upper = NULL,
                       fixed_parms = NULL, fixed_initials = NULL, atol = 1e-6, useExtraSolver = FALSE,
                       control = list())
{
    ctx <- CakeSetup(model, observed, parms.ini, state.ini, lower, upper, fixed_parms, fixed_initials,
                     atol, useExtraSolver)
    if (nrow(ctx$obs) == 0)
    {
        stop("No observations to fit", call. = FALSE)
    }
    CakeFinish(ctx, CakeOptimise(ctx, ctx$start, CakeMaxIter(control)), "OLS")
}

# Iteratively reweighted least squares: each round fits with every compartment weighted by its
# error variance from the previous round, until the largest change of an error variance is below
# control$irls.control$tol or control$irls.control$maxIter rounds have run.
CakeIrlsFit <- function(model, observed, parms.ini, state.ini, lower = NULL, upper = NULL,
                        fixed_parms = NULL, fixed_initials = NULL, atol = 1e-6, useExtraSolver = FALSE,
                        control = list())
{
    ctx <- CakeSetup(model, observed, parms.ini, state.ini, lower, upper, fixed_parms, fixed_initials,
                     atol, useExtraSolver)
    if (nrow(ctx$obs) == 0)
    {
        stop("No observations to fit", call. = FALSE)
    }
    irls <- control$irls.control
    maxIter <- if (is.null(irls$maxIter)) 10 else irls$maxIter
    tol <- if (is.null(irls$tol)) 1e-5 else irls$tol
    theta <- ctx$start
    variance <- ctx$sigma^2
    iteration <- 0
    repeat
    {
        iteration <- iteration + 1
        theta <- CakeOptimise(ctx, theta, CakeMaxIter(control))
        newVariance <- CakeErrorSd(ctx, theta)^2
        change <- max(abs(newVariance - variance))
        cat(sprintf("IRLS iteration at %d - Error variance change: %s\n", iteration, CakeNum(change)))
        if (change < tol || iteration >= maxIter)
        {
            break
        }
        variance <- newVariance
        ctx$sigma <- sqrt(variance)
    }
    CakeFinish(ctx, theta, "IRLS")
}

# Markov chain Monte Carlo (adaptive random-walk Metropolis) after a least squares fit. The
# likelihood weights each compartment by its error variance from that fit; the prior is flat
# within the bounds; proposals follow the fit's covariance. The first fifth of the niter
# iterations scales the proposal and is dropped; the rest gives the mean, standard deviation and
# quantiles. The seed used is printed; one is chosen when none (or 0, which means none) is given.
CakeMcmcFit <- function(model, observed, parms.ini, state.ini, lower = NULL, upper = NULL,
                        fixed_parms = NULL, fixed_initials = NULL, seed = NULL, niter = 1000, atol = 1e-6,
                        useExtraSolver = FALSE, control = list())
{
    ctx <- CakeSetup(model, observed, parms.ini, state.ini, lower, upper, fixed_parms, fixed_initials,
                     atol, useExtraSolver)
    if (nrow(ctx$obs) == 0)
    {
        stop("No observations to fit", call. = FALSE)
    }
    theta <- CakeOptimise(ctx, ctx$start, CakeMaxIter(control))
    ctx$sigma <- CakeErrorSd(ctx, theta)
    first <- CakeFinish(ctx, theta, "MCMC")

    if (is.null(seed) || is.na(seed) || seed == 0)
    {
        seed <- as.integer(floor(as.numeric(Sys.time()) * 1000) %% 1000000000) + 1L
    }
    cat(sprintf("Random Seed: %d\n", as.integer(seed)))
    set.seed(seed)

    d <- length(theta)
    niter <- max(as.integer(niter), 10L)
    burn <- niter %/% 5
    if (d > 0)
    {
        ctx$env$quiet <- TRUE
        logPost <- function(th) -0.5 * sum(CakeResiduals(ctx, th)^2)
        scale <- 2.38^2 / d
        proposal <- tryCatch(chol(scale * first$covariance), error = function(e) NULL)
        if (is.null(proposal) || any(!is.finite(proposal)))
        {
            proposal <- diag(0.01 * pmax(abs(theta), 1e-4), d)
        }
        chain <- matrix(NA_real_, niter, d)
        current <- theta
        currentLp <- logPost(current)
        accepted <- 0
        acceptedBefore <- 0
        every <- max(1L, niter %/% 20L)
        for (i in seq_len(niter))
        {
            candidate <- current + drop(stats::rnorm(d) %*% proposal)
            if (all(candidate >= ctx$lower & candidate <= ctx$upper))
            {
                lp <- logPost(candidate)
                if (is.finite(lp) && log(stats::runif(1)) < lp - currentLp)
                {
                    current <- candidate
                    currentLp <- lp
                    accepted <- accepted + 1
                }
            }
            chain[i, ] <- current
            # During burn-in the step is scaled every 50 iterations towards a quarter accepted.
            if (i <= burn && i %% 50 == 0)
            {
                rate <- (accepted - acceptedBefore) / 50
                acceptedBefore <- accepted
                proposal <- proposal * (if (rate < 0.15) 0.7 else if (rate > 0.4) 1.4 else 1)
            }
            if (i %% every == 0)
            {
                cat(sprintf("MCMC Call no. %d\n", i))
            }
        }
        ctx$env$quiet <- FALSE
        cat(sprintf("MCMC acceptance rate: %s\n", CakeNum(accepted / niter, 3)))
        kept <- chain[(burn + 1):niter, , drop = FALSE]
        colnames(kept) <- ctx$free
        theta <- stats::setNames(colMeans(kept), ctx$free)
    }

    # Statistics of the chain; sums of squares and residuals are unweighted.
    ctx$sigma[] <- 1
    fit <- CakeFinish(ctx, theta, "MCMC")
    fit$seed <- as.integer(seed)
    if (d > 0)
    {
        stats <- CakeParameterStats(theta, apply(kept, 2, stats::sd), fit$df)
        q <- apply(kept, 2, stats::quantile, probs = c(0.05, 0.95, 0.025, 0.975), names = FALSE)
        stats[, c("lower90", "upper90", "lower95", "upper95")] <- t(q)
        fit$stats <- stats
        fit$covariance <- suppressWarnings(stats::cov(kept))
    }
    fit
}

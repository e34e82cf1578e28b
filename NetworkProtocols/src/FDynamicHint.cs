/*
 * Holds one hint's test, its display action and its persistent state; Evaluate runs the test only
 * while the hint is not on stage.
 */
using System;
using System.Collections.Generic;

public class FDynamicHint
{
    public Func<Dictionary<string, object>, bool> EvalFunction { get; set; }
    public Action EvalSuccessAction { get; set; }
    public bool OnStage { get; set; }
    public string ClientActionName { get; set; }

    /// <summary>
    /// Passed to EvalFunction on every call, so counters survive between evaluations.
    /// </summary>
    public Dictionary<string, object> HintResources = new Dictionary<string, object>();

    /// <summary>
    /// Evaluates this hint
    /// </summary>
    public bool Evaluate()
    {
        if (OnStage == false)
        {
            // EvalFunction must be set; a null one throws here.
            bool success = EvalFunction(HintResources);

            if (success == true)
            {
                if (string.IsNullOrEmpty(ClientActionName) == false)
                {
                    // Analytics are sent only on success and only with a non-empty
                    // ClientActionName.
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientDynamicHint(FApp.MetaManager, ClientActionName);
                }
            }
            return success;
        }
        return false;
    }

    public bool Complete()
    {
        // Reads one shared world flag, so every on-stage hint sees the same result.
        return FApp.PageVisWorld.DismissDynamicDialog;
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using TangoSim;
using UnityEngine;

/// <summary>
/// Each hint counts rounds in its own HintResources; a hint is shown only after its condition has
/// held for cDefaultRoundsNeeded evaluations in a row.
/// </summary>
public class FDynamicHintManager
{
    protected const int cDefaultRoundsNeeded = 3;
    protected FVisWorld mVisWorld;
    protected FDynamicHint[] mHints;
    protected int mLastUpdateRound = -1;

    public void Init(FVisWorld visWorld)
    {
        mVisWorld = visWorld;
        mHints = new FDynamicHint[]
        {
            // When mana is capped, fewer than 3 hero units are in play and a unit card in your hand can be played
            new FDynamicHint {
                EvalFunction = Eval_ManaCappedHasUnits,
                EvalSuccessAction = () => { ShowConversationBubble("PlayCards"); }, 
                ClientActionName = "DHManaCappedHasUnits"
            },

            // When neither unit or building cards are playable
            new FDynamicHint {
                EvalFunction = Eval_CannotPlayCards,
                EvalSuccessAction = () => { ShowConversationBubble("Discard"); },
                ClientActionName = "DHCannotPlayCards"
            },

            // When mana is capped and you have 3+ units and a buff or gear that can be played, recommend playing those
            new FDynamicHint {
                EvalFunction = Eval_PlayBuffOrGear,
                EvalSuccessAction = () => { ShowConversationBubble("GearOrBuffs"); },
                ClientActionName = "DHPlayBuffOrGear"
            },

            // When an enemy crystal's hitpoints stay unchanged while a hero unit can attack it
            new FDynamicHint {
                EvalFunction = Eval_AttackCrystals,
                EvalSuccessAction = () => { ShowConversationBubble("AttackCrystals"); },
                ClientActionName = "DHAttackCrystals"
            }
        };

        mLastUpdateRound = -1;
    }

    public void Update()
    {
        // Check to see if we need to dismiss any on-stage hints
        foreach (FDynamicHint hint in mHints)
        {
            if (hint.OnStage == true)
            {
                if (hint.Complete() == true)
                {
                    // OnStage is cleared only once the dialog is actually removed; otherwise
                    // removal is retried on the next frame.
                    if (FApp.PageVisWorld.TryRemoveDynamicHintDialog(hint.ClientActionName) == true)
                    {
                        hint.OnStage = false;
                    }
                }
            }
        }

        // Only process hints during control player's turn
        if (mVisWorld.IsControlPlayersTurn() == false)
            return;

        // Hints are evaluated at most once per round, so each evaluator's counter advances by one
        // per round.
        if (mVisWorld.RoundCount != mLastUpdateRound)
        {
            // Check to see if we should show any new hints
            foreach (FDynamicHint hint in mHints)
            {
                // Evaluate is called in array order and stops at the first success, so earlier
                // hints take priority. Hints after it are not evaluated that round, so their
                // counters do not move.
                if (hint.Evaluate() == true)
                {
                    hint.EvalSuccessAction();
                    hint.OnStage = true;
                    break;
                }
            }
        }

        // Updated only during the control player's turn, so the first frame of each of that
        // player's rounds triggers evaluation.
        mLastUpdateRound = mVisWorld.RoundCount;
    }
    
    protected void ShowConversationBubble(string hintName)
    {
        if (mVisWorld == null)
            return;

        // The text is a localization key built from the hint name.
        string record = string.Format("DynamicHint.{0}.Desc", hintName);

        FDialogBubbleData data = new FDialogBubbleData();
        data.Duration = -1.0f; // manually dismiss when criterion is met
        data.Modal = false;
        data.Text = record;
        data.IsDynamicHint = true;

        mVisWorld.PageVisWorld.QueueDialogBubbleData(data);
    }

    protected bool Eval_ManaCappedHasUnits(Dictionary<string, object> hintResources)
    {
        if (hintResources.ContainsKey("RoundCount") == false)
            hintResources["RoundCount"] = 0;
        
        bool flag = true;

        // Evaluate three distinct flags. If all are true, evaluates to true,
        // otherwise evaluates to false
        int evalIndex = -1;
        // The checks stop at the first condition that fails, so the more expensive hand scan runs
        // only when the first two checks pass.
        while (flag == true && evalIndex < 2)
        {
            evalIndex++;

            switch (evalIndex)
            {
                case 0:
                    // 1) Mana must be capped
                    if (mVisWorld.ControlPlayer.Mana < mVisWorld.ControlPlayer.ManaCap.Value)
                    {
                        flag = false;
                    }
                    break;

                case 1:
                    // 2) Must have fewer than three hero units in play
                    IEnumerable<FSimUnit> heroUnits = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero"));
                    // The counting here is the same as in Eval_PlayBuffOrGear, but with the
                    // opposite threshold, so at most one of the two can pass.
                    int heroCount = heroUnits.Count();
                    if (heroCount >= 3)
                    {
                        flag = false;
                    }
                    break;

                case 2:
                    // 3) Must have a unit summon card in player's hand that can actually be played
                    IEnumerable<FSimCard> handSummonCards = mVisWorld.ControlPlayer.Piles.Hand.Where(c => c.ProtoCard.IsTag("SummonCard") == true &&
                                                                                                           c.ProtoCard.IsTag("BuildingCard") == false);

                    bool flag3 = (from h in handSummonCards
                                  where mVisWorld.ControlPlayer.CanPlayCardAnywhere(FRandom.Generic, h, mVisWorld.SimWorld, false, true, true)
                                  select h).Any<FSimCard>();

                    if (flag3 == false)
                    {
                        flag = false;
                    }
                    break;
            }
        }

        // Only results in true if conditions are true over number of rounds. Resets round count if 
        // any condition is false                
        if (flag == true)
            hintResources["RoundCount"] = (int)hintResources["RoundCount"] + 1;
        else
        {
            hintResources["RoundCount"] = 0;
            return false;
        }
        // With 3 needed, this returns true on the third consecutive qualifying round and on every
        // later one until a condition fails.
        return (int)hintResources["RoundCount"] >= cDefaultRoundsNeeded;
    }

    protected bool Eval_CannotPlayCards(Dictionary<string, object> hintResources)
    {
        // When discarding is not allowed the hint never applies, and its counter is left
        // unchanged.
        if (mVisWorld.SimWorld.DiscardAllowed == false)
            return false;

        if (hintResources.ContainsKey("RoundCount") == false)
            hintResources["RoundCount"] = 0;

        // 1) If there are no cards in the control player's hand that can be played, show message
        bool flag = (from h in mVisWorld.ControlPlayer.Piles.Hand
                     where mVisWorld.ControlPlayer.CanPlayCardAnywhere(FRandom.Generic, h, mVisWorld.SimWorld, false, true, true)
                     select h).Any<FSimCard>() == false;

        if (flag == true)
            hintResources["RoundCount"] = (int)hintResources["RoundCount"] + 1;
        else
        {
            hintResources["RoundCount"] = 0;
            return false;
        }
        return (int)hintResources["RoundCount"] >= cDefaultRoundsNeeded;
    }

    protected bool Eval_PlayBuffOrGear(Dictionary<string, object> hintResources)
    {
        if (hintResources.ContainsKey("RoundCount") == false)
            hintResources["RoundCount"] = 0;

        bool flag = true;

        // Evaluate three distinct flags. If all are true, evaluates to true,
        // otherwise evaluates to false
        int evalIndex = -1;
        while (flag == true && evalIndex < 2)
        {
            evalIndex++;

            switch (evalIndex)
            {
                case 0:
                    // 1) Mana must be capped
                    if (mVisWorld.ControlPlayer.Mana < mVisWorld.ControlPlayer.ManaCap.Value)
                    {
                        flag = false;
                    }
                    break;

                case 1:
                    // 2) Must have at least three units in play
                    IEnumerable<FSimUnit> heroUnits = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero"));
                    int heroCount = heroUnits.Count();
                    if (heroCount < 3)
                    {
                        flag = false;
                    }
                    break;

                case 2:
                    // 3) Must have a playable ally buff
                    IEnumerable<FSimCard> handSummonCards = mVisWorld.ControlPlayer.Piles.Hand.Where(c => c.ProtoCard.IsTag("AIAlly") == true);

                    bool flag3 = (from h in handSummonCards
                                  where mVisWorld.ControlPlayer.CanPlayCardAnywhere(FRandom.Generic, h, mVisWorld.SimWorld, false, true, true)
                                  select h).Any<FSimCard>();

                    // if there are no ally buffs in hand, do not play gear dialog
                    if (flag3 == false)
                    {
                        flag = false;
                    }
                    break;
            }
        }

        // Only results in true if conditions are true over number of rounds. Resets round count if 
        // any condition is false                
        if (flag == true)
            hintResources["RoundCount"] = (int)hintResources["RoundCount"] + 1;
        else
        {
            hintResources["RoundCount"] = 0;
            return false;
        }
        return (int)hintResources["RoundCount"] >= cDefaultRoundsNeeded;
    }

    protected bool Eval_AttackCrystals(Dictionary<string, object> hintResources)
    {
        bool eval = false;

        FSimUnit[] controlHeroes = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero")).ToArray();
        FSimPlayer aiPlayer = mVisWorld.SimWorld.Players.FirstOrDefault(p => p.IsAI == true);
        if (aiPlayer != null)
        {
            FSimUnit[] aiCrystals = aiPlayer.SearchableUnits.Where(u => u.IsTag("Crystal")).ToArray();

            foreach (FSimUnit crystal in aiCrystals)
            {
                // The last seen hitpoints of each crystal, stored by ID, tell whether it took
                // damage since the previous evaluation.
                string hashKey = "CrystalHP_" + crystal.ID;
                if (hintResources.ContainsKey(hashKey) == false)
                {
                    hintResources[hashKey] = crystal.Hitpoints;
                }
                else if ((int)hintResources[hashKey] != crystal.Hitpoints)
                {
                    // A change in hitpoints only records the new value. Per-unit counters keep
                    // their values rather than resetting.
                    hintResources[hashKey] = crystal.Hitpoints;
                }
                else
                {
                    // hintResources[hashKey] == crystal.Hitpoints so we can evaluate now for units that can attack it
                    foreach (FSimUnit unit in controlHeroes)
                    {
                        string unitHashKey = crystal.ID + "_" + unit.ID;
                        string spellRetTarget = string.Empty;
                        var spell = unit.FindSpell(unit.Position, crystal, crystal.Position, true, ref spellRetTarget);
                        if (spell != null)
                        {
                            // unit is a hero unit and can attack crystal, update round count
                            if (hintResources.ContainsKey(unitHashKey) == false)
                            {
                                // The first round a unit can attack records 0, so it takes
                                // cDefaultRoundsNeeded + 1 such rounds, e.g. 4, to trigger.
                                hintResources[unitHashKey] = 0;
                            }
                            else
                            {
                                hintResources[unitHashKey] = (int)hintResources[unitHashKey] + 1;
                                if ((int)hintResources[unitHashKey] >= cDefaultRoundsNeeded)
                                {
                                    // can be a hint here
                                    eval = true;
                                    // This break leaves only the hero loop, so the remaining
                                    // crystals still update their counters.
                                    break;
                                }                                
                            }
                        }
                        else
                        {
                            // unit cannot attack crystal, reset this particular count
                            if (hintResources.ContainsKey(unitHashKey) == true)
                                hintResources[unitHashKey] = 0;
                        }
                    }
                }
            }
        }

        return eval;
    }
}

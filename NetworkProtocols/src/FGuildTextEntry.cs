/*
 * A text entry that raises InputChangedEvent on every key input and CheckEvent once typing has
 * paused for cTimerWait seconds. Each key input restarts the countdown. HandleUpdate subtracts
 * frame time from it and fires CheckEvent when it reaches zero.
 */
using UnityEngine;
using System;
using TangoMeta;

public class FGuildTextEntry : FTextEntry
{
    protected event Action InputChangedEvent;
    protected event Action CheckEvent;
    private float mTimer = 0;
    protected float cTimerWait = 0.5f;

    public FGuildTextEntry(string name, string font, float fontSize, HorizSide justificationX, 
                      VertSide justificationY, int maxInputLength)
        : base(name, font, fontSize, justificationX, justificationY, maxInputLength, false, true)
    { 
        
    }
    
    public void AddInputChangedEvent(Action action)
    {
        // Removing the handler before adding it keeps repeated calls from subscribing the same
        // handler twice.
        InputChangedEvent -= action;
        this.InputChangedEvent += action;
    }
    
    public void RemoveInputChangedEvent(Action action)
    {
        InputChangedEvent -= action;
    }

    public void AddCheckEvent(Action action)
    {
        CheckEvent -= action;
        this.CheckEvent += action;
    }
    
    public void RemoveCheckEvent(Action action)
    {
        CheckEvent -= action;
    }
    
    protected override void HandleUpdate()
    {
        base.HandleUpdate();
        // The countdown only runs while a check handler exists. For example, keys typed at 0 s and
        // 0.3 s fire the check at about 0.8 s.
        if (mTimer > 0 && CheckEvent != null)
        {
            mTimer -= Time.deltaTime;
            if (mTimer <= 0)
                CheckEvent();
        }
    }
    
    public override void HandleKeyInput(string input)
    {
        base.HandleKeyInput(input);
        // Each keystroke resets the delay, so the check waits for a pause in typing.
        mTimer = cTimerWait;
        if (InputChangedEvent != null)
            InputChangedEvent();
    }
}

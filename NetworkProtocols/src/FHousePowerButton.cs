/*
 * A button that shows a power card: a masked icon, a frame chosen by faction, self or enemy, a
 * name label, a cost badge and an optional glow. Layout scales every part against the 128-pixel
 * default size. SetData and SetDataNoPower choose the sprites and cost, while SetCost and SetGlow
 * attach or detach the badge and glow as children. SetData stores mPassive before calling SetCost,
 * which reads it.
 */
using UnityEngine;
using TangoSim;

public class FHousePowerButton : FUIButton
{
    public static Vector2 cDefaultSize = new Vector2(128f, 128f);

    protected FMaskedSprite     mIcon;
    protected FSprite           mFrame;
    protected FGameObjectNode   mGlow;
    protected FNode             mCostNode;
    protected FSprite           mCostBackground;
    protected FLabel            mCostText;
    protected FLabel            mNameText;
    /// <summary>
    /// When this is true, SetCost hides the cost badge.
    /// </summary>
    protected bool              mPassive;

    protected Vector2           mSize = cDefaultSize;
    /// <summary>
    /// A negative cost means there is no cost, and the badge is hidden.
    /// </summary>
    protected int               mCost = -1;
    protected bool              mShowCost = true;
    /// <summary>
    /// While this is empty, PowerProtoCard returns null.
    /// </summary>
    protected string            mSimProtoName = string.Empty;

    public FSimProtoCard PowerProtoCard
    {
        get
        {
            if (string.IsNullOrEmpty(mSimProtoName))
            {
                return null;
            }
            return FSimProtoCardManager.GetProtoCard(mSimProtoName);
        }
    }
    
    public FHousePowerButton(string name, bool showCost)
        : base(name)
    {
        // The glow is created but only parented by SetGlow(true, ...).
        mGlow = new FGameObjectNode("Prefabs/UI/FXCardHighlight_Power");
        mGlow.UseConcatenatedColor = false;

        mIcon = new FMaskedSprite(name + "Icon", "PowerIconMissing.png");
        mIcon.SetParent(this);

        mFrame = new FSprite(name + "Frame", "BlackSquare.png");
        mFrame.SetParent(this);

        mCostNode = new FNode(name + "CostNode");
        mCostNode.SetParent(this);

        mCostBackground = new FSprite(name + "CostBackground", "IconMana.64.png");
        mCostBackground.SetParent(mCostNode);

        mCostText = new FLabel(name + "CostText", "CardName", string.Empty, 36f, true, true, false);
        mCostText.SetParent(mCostNode);
        mCostText.ShrinkToFitContainer(false);
        
        mNameText = new FLabel("DefaultStyleLight", string.Empty, 24f, true, true, false);
        mNameText.SetParent(this);
        mNameText.Wrap = true;

        // The constructor's SetCost and SetGlow calls are not made here, so the badge stays
        // attached until SetData or SetCost runs.
        mShowCost = showCost;
        
        Layout(mSize);
    }

    public void Layout(Vector2 size)
    {
        mSize = size;
        // The scale comes from the width alone. For a size of 64, aspect is 0.5, the glow margins
        // are ceil(0.55) = 1, and the cost badge is ceil(24) = 24.
        float aspect = mSize.x / cDefaultSize.x;

        Vector2 glowMargins = new Vector2(Mathf.CeilToInt(1.1f * aspect), Mathf.CeilToInt(1.1f *aspect));
        Vector2 costSize = new Vector2(Mathf.CeilToInt(48f * aspect), Mathf.CeilToInt(48f * aspect));

        mGlow.DockInside(this, InnerDock.kMiddle, glowMargins);
        mIcon.DockInside(this, InnerDock.kMiddle, mSize);
        mFrame.DockInside(this, InnerDock.kMiddle, mSize);
        mCostNode.DockInside(this, InnerDock.kTopLeft, costSize);
        mCostBackground.DockInside(mCostNode, InnerDock.kMiddle, costSize);
        mCostText.DockInside(mCostNode, InnerDock.kMiddle, costSize);
        mNameText.DockInside(this, InnerDock.kBottomLeft, mSize);
    }

    public void SetDataNoPower(int factionID)
    {
        // An unknown faction falls back to 0. The D3 format pads to three digits, giving
        // "PowerButtonFrameFaction000.png", and 7 would give "007".
        int uiFactionID = 0;
        FSimFaction faction = FSimFactionManager.GetFactionByDBID(factionID);
        if (faction != null)
        {
            uiFactionID = faction.UIFactionID;
        }

        SetIconAndName(string.Empty, string.Empty);
        mFrame.SetSprite("PowerButtonFrameFaction" + uiFactionID.ToString("D3") + ".png");
        // A cost of -1 hides the badge.
        SetCost(-1);
        SetGlow(false, false);
    }

    public void SetData(int factionID, bool self, string icon, string name, bool passive, int cost, bool resetGlow)
    {
        SetIconAndName(icon, name);

        // A non-negative faction ID picks a faction frame, and the self flag is used only
        // otherwise.
        if (factionID >= 0)
        {
            int uiFactionID = 0;
            FSimFaction faction = FSimFactionManager.GetFactionByDBID(factionID);
            if (faction != null)
            {
                uiFactionID = faction.UIFactionID;
            }
            mFrame.SetSprite("PowerButtonFrameFaction" + uiFactionID.ToString("D3") + ".png");
        }
        else if (self)
        {
            mFrame.SetSprite("PowerButtonFrameSelf.png");
        }
        else
        {
            mFrame.SetSprite("PowerButtonFrameEnemy.png");
        }

        mPassive = passive;
        SetCost(cost);
        // When resetGlow is false, the current glow state is kept.
        if (resetGlow)
        {
            SetGlow(false, false);
        }
    }

    public void SetIconAndName(string icon, string name)
    {
        if (string.IsNullOrEmpty(icon))
        {
            mIcon.SetSprite("PowerIconMissing.png");
        }
        else
        {
            mIcon.SetSprite(icon);  
        }
        
        // The mask is applied again after each sprite change.
        mIcon.SetMask("PowerIconMask.png");
        mNameText.Text = name;
    }

    public void SetCost(int cost)
    {
        mCost = cost;
        // The text is updated even when the badge ends up hidden.
        mCostText.Text = mCost.ToString();
        if (mPassive || mCost < 0 || !mShowCost)
        {
            mCostNode.Unparent();
        }
        else
        {
            mCostNode.SetParent(this);
        }
    }

    public void SetGlow(bool on, bool disable)
    {
        if (on)
        {
            Color = FColorNames.Get("UIBody");
            // The OnStage check stops the glow from being re-parented. It is moved to the bottom
            // of the child order, behind the icon.
            if (!mGlow.OnStage)
            {
                mGlow.SetParent(this);
                mGlow.MoveToBottom();
            }
        }
        else
        {
            // The disable flag only matters when turning the glow off, where it picks the disabled
            // tint.
            Color = disable ? FUI.Colors.UIDisabled : FColorNames.Get("UIBody");
            mGlow.Unparent();
        }
    }
} // FHousePowerButton

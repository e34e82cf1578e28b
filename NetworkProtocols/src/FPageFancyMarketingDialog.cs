using System;
using System.Collections.Generic;

#if UNITY_EDITOR || UNITY_STANDALONE
using UnityEngine;
#else
using CoreImports;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.UI;
#endif

using TangoMeta.DataBinding;
using TangoSim;

public class FUILayoutData
{
    public FUILayoutData()
    {
        Size = UnityEngine.Vector2.zero;
        Dock = InnerDock.Center;
        Offset = UnityEngine.Vector2.zero;
    }

    public FUILayoutData(UnityEngine.Vector2 size, InnerDock dock, UnityEngine.Vector2 offset)
    {
        Size = size;
        Dock = dock;
        Offset = offset;
    }

    public UnityEngine.Vector2 Size;
    public InnerDock Dock;
    public UnityEngine.Vector2 Offset;
}

public class FUITextLine
{
    public FUITextLine(string text, string font, float pointSize, UnityEngine.Color textColor, FNode.Sides justifyX, bool usesMarkup, bool wrap)
    {
        Text = text;
        Font = font;
        PointSize = pointSize;
        TextColor = textColor;
        JustifyX = justifyX;
        UsesMarkup = usesMarkup;
        Wrap = wrap;
    }

    public string Text = String.Empty;
    public bool UsesMarkup = true;
    public string Font = "DefaultStyle";
    public float PointSize = 36f;
    public UnityEngine.Color TextColor = UnityEngine.Color.white;
    public bool Wrap;
    public FNode.Sides JustifyX;
}

public class FUITextLineStack : FNode
{
    public FUITextLineStack(string name, FNodeStack.Modes stackMode, float stackMargin, float stackItemMargin)
        : base(name)
    {
        mStack = new FNodeStack(Name + ".Stack", stackMode, stackItemMargin);
        mStack.ExpandToFill(this, 0, 0);
        mStack.SetParent(this);
        mStackMargin = stackMargin;
        mStackItemMargin = stackItemMargin;
    }

    public UnityEngine.Vector2 Size { get; protected set; }

    public void AddLine(FUITextLine line)
    {
        mLines.Add(line);
    }

    public void Layout(float width)
    {
        float height = 0f;

        for (int i = 0; i < mLines.Count; ++i)
        {
            FLabel textLabel = new FLabel(mLines[i].Font, mLines[i].Text, mLines[i].PointSize, !mLines[i].Wrap, mLines[i].UsesMarkup, false);
            textLabel.Color = mLines[i].TextColor;
            textLabel.Wrap = mLines[i].Wrap;
            textLabel.Justify(mLines[i].JustifyX, FNode.Sides.Middle);
            textLabel.SetParent(this);
            textLabel.DockInside(this, InnerDock.Center, width, 64f, 0f, 0f);
            height += textLabel.TextHeight;
            textLabel.Unparent();
            mStack.StackChild(textLabel, new UnityEngine.Vector2(width, textLabel.TextHeight));

            if (i < mLines.Count - 1)
                height += mStackItemMargin;
        }

        Size = new UnityEngine.Vector2(width, height + 2f * mStackMargin);
        MarkDirtyRecursive();
    }

    protected FNodeStack mStack;
    protected List<FUITextLine> mLines = new List<FUITextLine>();
    protected List<FLabel> mLabels = new List<FLabel>();
    protected float mStackMargin;
    protected float mStackItemMargin;
}

public class FFancyMarketingEntry : FNode
{
    public FFancyMarketingEntry(string name, FUILayoutData layoutData, bool stackedInParent)
        : base(name)
    {
        LayoutData = layoutData;
        Background = null;
        Icon = null;
        IconLayoutData = null;
        TextLineStack = null;
        StackedInParent = stackedInParent;
    }

    public FUILayoutData LayoutData { get; protected set; }
    public FSlicedSprite Background { get; protected set; }
    public FSprite Icon { get; protected set; }
    public FUILayoutData IconLayoutData { get; protected set; }
    public FUITextLineStack TextLineStack { get; protected set; }
    public bool StackedInParent { get; protected set; }

    public void SetupBackground(string background, float backgroundAlpha)
    {
        Background = new FSlicedSprite(Name + ".Background", background);
        Background.Alpha = backgroundAlpha;
        Background.ExpandToFill(this, 0, 0);
    }

    public void SetupIcon(string icon, FUILayoutData layoutData)
    {
        Icon = new FSprite(Name + ".Icon", icon);
        IconLayoutData = layoutData;
    }

    public void SetupTextLineStack(FNodeStack.Modes stackMode, float stackMargin, float itemStackMargin)
    {
        TextLineStack = new FUITextLineStack(Name + ".TextLineStack", stackMode, stackMargin, itemStackMargin);
        TextLineStack.ExpandToFill(this, 0, 0);
    }

    public bool AddTextLine(FUITextLine textLine)
    {
        if (TextLineStack == null)
            return false;

        TextLineStack.AddLine(textLine);
        return true;
    }

    public void Layout()
    {
        if (Background != null)
            Background.SetParent(this);

        if (Icon != null)
        {
            Icon.SetParent(this);
            Icon.DockInside(this, IconLayoutData.Dock, IconLayoutData.Size, IconLayoutData.Offset);
        }

        if (TextLineStack != null)
        {
            TextLineStack.SetParent(this);
            TextLineStack.Layout(LayoutData.Size.x);
            LayoutData.Size = TextLineStack.Size;
        }
    }
}

public class FPageFancyMarketingDialog : FPageMarketingDialog
{
    public FPageFancyMarketingDialog(string name) : base(name)
    {
    }

    public void SetupStack(FUILayoutData stackLD, FNodeStack.Modes stackMode, float itemMargin)
    {
        mEntryStackLD = stackLD;
        mEntryStack = new FNodeStack(Name + ".EntryStack", stackMode, itemMargin);
    }

    public void SetupIcon(string name, FUILayoutData layoutData, string icon)
    {
        SetupIcon(name, layoutData, icon, new FUILayoutData(layoutData.Size, InnerDock.Center, UnityEngine.Vector2.zero));
    }

    public void SetupIcon(string name, FUILayoutData layoutData, string icon, FUILayoutData iconLayoutData)
    {
        FFancyMarketingEntry entry = new FFancyMarketingEntry(name, layoutData, false);
        entry.SetupIcon(icon, iconLayoutData);
        mEntries.Add(entry);
    }

    public void SetupTextBox(string name, FUILayoutData layoutData, bool stacked, List<FUITextLine> lines, float stackMargin, float stackItemMargin)
    {
        FFancyMarketingEntry entry = new FFancyMarketingEntry(name, layoutData, stacked);
        entry.SetupBackground("BlackSquare.png", 0.5f);
        entry.SetupTextLineStack(FNodeStack.Modes.Vertical, stackMargin, stackItemMargin);

        for (int i = 0; i < lines.Count; ++i)
            entry.AddTextLine(lines[i]);

        mEntries.Add(entry);
    }

    public void SetupTextBox(string name, FUILayoutData layoutData, bool stacked, List<FUITextLine> lines, float fTextBoxLineOffsetY)
    {
        SetupTextBox(name, layoutData, stacked, lines, fTextBoxLineOffsetY, fTextBoxLineOffsetY);
    }

    public override void Layout()
    {
        base.Layout();

        if (mEntryStack != null)
        {
            mEntryStack.SetParent(mDialog);
            mEntryStack.DockInside(mDialog, mEntryStackLD.Dock, mEntryStackLD.Size, mEntryStackLD.Offset);
        }

        for (int i = 0; i < mEntries.Count; ++i)
        {
            if (mEntries[i].StackedInParent)
            {
                mEntries[i].Layout();
                mEntryStack.StackChild(mEntries[i], mEntries[i].LayoutData.Size, mEntries[i].LayoutData.Offset);
            }
            else
            {
                mEntries[i].Layout();
                mEntries[i].SetParent(mDialog);
                mEntries[i].DockInside(mDialog, mEntries[i].LayoutData.Dock, mEntries[i].LayoutData.Size, mEntries[i].LayoutData.Offset);
            }
        }
    }

    protected FSprite mSprite;
    protected FNodeStack mEntryStack;
    protected FUILayoutData mEntryStackLD;
    protected List<FFancyMarketingEntry> mEntries = new List<FFancyMarketingEntry>();
}

/*
 * Colours a ground grid through a downward orthographic Projector whose material reads a per-cell
 * mask. Init builds the projector, a power-of-two mask texture with a CPU byte buffer, and a
 * render texture that the material samples. Every frame, Update clears all grid cells and lets the
 * function set by SetZoneFunc paint zones through SetZone. ApplyData then uploads the buffer and
 * blends it into the render texture.
 */
using System;
using UnityEngine;
using Layers = FPhysicsLayers.Layers;

public class FDropZoneRenderer : MonoBehaviour
{
    public enum Zone
    {
        None,
        Color1,
        Color2
    }

    protected Projector mProjector;

    protected Material mMaterial;
    protected Texture2D mMaskTexture;
    protected RenderTexture mFinalMaskRT;

    protected static Shader sBlitBlendShader;
    protected Material mBlitBlendMaterial;

    protected byte[] mTextureData;
    protected int mGridWidth;
    protected int mGridHeight;

    protected Action<FDropZoneRenderer> mZoneFunc;

    #region Public Methods

    public void Init(Vector3 gridOrigin, int gridWidth, int gridHeight, float gridSize)
    {
        if (sBlitBlendShader == null)
            sBlitBlendShader = Shader.Find("Hidden/BlitBlend");
        mBlitBlendMaterial = new Material(sBlitBlendShader);
        
        mGridWidth = gridWidth;
        mGridHeight = gridHeight;

        float worldWidth = gridWidth * gridSize;
        float worldHeight = gridHeight * gridSize;

        // Centres the projector over the grid 50 units up; rotating 90 degrees about X points it
        // straight down, and the far plane of 100 reaches 50 units below the origin.
        transform.position = gridOrigin + new Vector3(0.5f * worldWidth, 50f, 0.5f * worldHeight);
        transform.rotation = Quaternion.Euler(90f, 0f, 0f);

        mProjector = FUtil.GetOrCreateComponent<Projector>(this.gameObject);
        mProjector.orthographic = true;
        mProjector.nearClipPlane = 0.1f;
        mProjector.farClipPlane = 100f;

        // Example: a 10 by 6 grid gets a 16 by 8 mask; the padding cells are never written and
        // stay zero.
        int maskWidth = Mathf.NextPowerOfTwo(gridWidth);
        int maskHeight = Mathf.NextPowerOfTwo(gridHeight);

        mMaskTexture = new Texture2D(maskWidth, maskHeight, TextureFormat.ARGB4444, false);
        mMaskTexture.wrapMode = TextureWrapMode.Clamp;

        mFinalMaskRT = new RenderTexture(maskWidth, maskHeight, 0, RenderTextureFormat.ARGB32);

        ClearRT();
        
        // ARGB4444 uses two bytes per pixel, so a 16 by 8 mask needs 256 bytes, the size
        // LoadRawTextureData expects.
        mTextureData = new byte[maskWidth * maskHeight * 2];

        ApplyData();

        mMaterial = new Material(Shader.Find("DordeLin/IXTENORDropZoneGridProjector"));
        mMaterial.SetTexture("_Tex1", FAssetBundleManager.Get<Texture2D>("Textures/TestGrid"));
        mMaterial.SetTexture("_Tex2", FAssetBundleManager.Get<Texture2D>("Textures/TestGrid2"));
        mMaterial.SetTexture("_MaskTex", mFinalMaskRT);
        mMaterial.SetColor("_Color1", new Color(0, 0, 1, 1));
        mMaterial.SetColor("_Color2", new Color(1, 0, 0, 1));
        mMaterial.SetVector("_Params", new Vector4(gridOrigin.x, gridOrigin.z, 1.0f / gridSize, 0f));
        // Uses the padded mask size, not the grid size, matching the row layout SetZone writes.
        mMaterial.SetVector("_Params2", new Vector4(1.0f / (gridSize * maskWidth), 1.0f / (gridSize * maskHeight), 0f, 0f));

        mProjector.material = mMaterial;
        // orthographicSize is half the projected height, and aspectRatio stretches that to the
        // grid width.
        mProjector.orthographicSize = 0.5f * worldHeight;
        mProjector.aspectRatio = worldWidth / worldHeight;
        // Every layer except Ground is ignored, so the grid lands only on ground geometry.
        mProjector.ignoreLayers = ~0 & ~FPhysicsLayers.GetLayerMask(Layers.Ground);
    }

    public void UpdateMask()
    {
        for (int y = 0; y < mGridHeight; y++)
        {
            for (int x = 0; x < mGridWidth; x++)
            {
                // Resets every grid cell on each call, so the zone function only has to mark cells
                // and never clear them.
                SetZone(x, y, Zone.None);
            }
        }

        if (mZoneFunc != null)
            mZoneFunc(this);

        ApplyData();
    }
    
    public void SetZone(int x, int z, Zone zone)
    {
        int textureWidth = mMaskTexture.width;
        // Rows use the padded texture width; for example x 3, z 2 on a 16-wide mask gives index 2
        // × 35 = 70. Coordinates outside the mask throw IndexOutOfRangeException, and cells inside
        // the mask but outside the grid are not cleared by UpdateMask.
        int index = 2 * (z * textureWidth + x);

        switch (zone)
        {
            case Zone.None:
                mTextureData[index] = (byte)0;
                mTextureData[index + 1] = (byte)0;
                break;
            case Zone.Color1:
                mTextureData[index] = (byte)15;
                mTextureData[index + 1] = (byte)0;
                break;
            case Zone.Color2:
                mTextureData[index] = (byte)255;
                mTextureData[index + 1] = (byte)15;
                break;
        }
    }
    #endregion

    #region MonoBehaviour methods
    public void Update()
    {
        UpdateMask();
    }
    #endregion
    
    protected void ApplyData()
    {
        mMaskTexture.LoadRawTextureData(mTextureData);
        mMaskTexture.Apply();
        
        // Blit texture with lerp blend
        var speed = 6.0f;
        // Example: at 60 frames per second deltaTime is about 0.0167, giving 0.1; any frame of 1/6
        // second or longer hits the cap of 1.
        var lerpFactor = Time.deltaTime * speed;
        lerpFactor = Mathf.Min(lerpFactor, 1f);
        mBlitBlendMaterial.SetFloat("_Alpha", lerpFactor);
        Graphics.Blit(mMaskTexture, mFinalMaskRT, mBlitBlendMaterial);
    }

    protected void ClearRT()
    {
        RenderTexture prevActive = RenderTexture.active;
        RenderTexture.active = mFinalMaskRT;
        // Clears colour only, since this texture has no depth buffer, then restores whichever
        // render texture was active.
        GL.Clear(false, true, Color.clear);
        RenderTexture.active = prevActive;
    }

    public void SetZoneFunc(Action<FDropZoneRenderer> zoneFunc)
    {
        mZoneFunc = zoneFunc;

        if (zoneFunc == null)
        {
            // Deactivating the GameObject stops Update and hides the projector while no zone
            // function is set.
            this.gameObject.SetActive(false);
        }
        else
        {
            this.gameObject.SetActive(true);
            // Clearing discards the blended mask left by an earlier function, so the new zones
            // blend in from empty.
            ClearRT();
        }
    }
}

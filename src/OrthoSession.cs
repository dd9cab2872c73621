/*
 * Bundles one ortho model with its own view and selection objects. Each constructor stores the
 * model and its treatment data, then builds a TreatmentViewManager over them and a ToothSelector
 * over that manager. Dispose releases those two in that order, then the treatment data.
 */
using Talmero.App;
using Talmero.Core;
using Talmero.Render;

using System;


public sealed class OrthoSession : IDisposable
{
    #region Property
    public SellafenOrthoData Data { get; private set; }

    public TreatmentData TreatmentData { get; private set; }

    public RenderHandler Renderer { get; private set; }

    public string Key { get; private set; }

    public string Name { get; private set; }

    public string Code { get; private set; }

    public TreatmentViewManager Context { get; private set; }

    public ToothSelector Display { get; private set; }
    #endregion


    #region Constructor
    /// <summary>
    /// Sets Name and Code and leaves Key null. A null model throws when treatmentData is read,
    /// before anything is built.
    /// </summary>
    public OrthoSession(SellafenOrthoData sellafen, RenderHandler renderHandler, string clinic, string patient)
    {
        this.Data = sellafen;
        this.TreatmentData = sellafen.treatmentData;
        this.Name = clinic;
        this.Code = patient;
        this.Renderer = renderHandler;

        Context = new TreatmentViewManager(sellafen, renderHandler);
        Display = new ToothSelector(Context);
    }

    /// <summary>
    /// Sets only Key, so Name and Code stay null.
    /// </summary>
    public OrthoSession(SellafenOrthoData sellafen, RenderHandler renderHandler, string key)
    {
        this.Data = sellafen;
        this.TreatmentData = sellafen.treatmentData;
        this.Key = key;
        this.Renderer = renderHandler;

        Context = new TreatmentViewManager(sellafen, renderHandler);
        Display = new ToothSelector(Context);
    }
    #endregion


    #region Methods
    public void Dispose()
    {
        Context.Dispose();
        Display.Dispose();
        this.TreatmentData?.Dispose();
    }
    #endregion
}

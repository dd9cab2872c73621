/*
 * Pairs a rendered tooth or pontic mesh with its optional treatment records. The constructor sets
 * the mesh once, while the records may stay null.
 */
#nullable enable

using Talmero.App;
using Talmero.Core;
using Talmero.IData;
using Talmero.Render;

// 牙位物件
public class ToothRenderData
{
    public ToothId SelectedTooth;
    public TreatmentToothInfo? ToothRecord;
    public TreatmentToothAttachInfo? AttachmentRecord;
    /// <summary>
    /// Readonly, so showing a different mesh takes a new instance.
    /// </summary>
    public readonly MeshRenderObject Mesh;

    public ToothRenderData(MeshRenderObject tooth)
    {
        this.Mesh = tooth;
    }
}

// 橋體物件
public class PonticRenderData
{
    public TreatmentPonticInfo? PonticRecord;
    public readonly MeshRenderObject Mesh;

    public PonticRenderData(MeshRenderObject pontic)
    {
        this.Mesh = pontic;
    }
}

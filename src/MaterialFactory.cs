/*
 * Turns a material type into a named material from the MaterialHandler singleton, passing along a
 * render queue value. Two entry points first adjust the type. CreateAttachMaterial switches
 * attachment states to their dimple variants when the attachment is a dimple.
 * CreateMaterialForView switches gingiva, bone and tooth types to translucent variants when the
 * view flags ask for it. After that, every path looks up a name in GetMaterialName and hands it,
 * with the queue, to CreateOrFindMaterial. The handler singleton is the only shared state.
 */
using Talmero.App.Logic;
using Talmero.App;
using Talmero.Core;
using Talmero.Render;
using Localization;

internal static class MaterialFactory
{
    /// <summary>
    /// The type is changed only when an attachment is given and AttachManager reports its name as a
    /// dimple. For example, AttachHover with a dimple attachment becomes AttachDimpleHover.
    /// Non-attachment types reach ToDimpleType but come back unchanged.
    /// </summary>
    public static MaterialObject CreateAttachMaterial(
      MaterialType mt,
      TreatmentToothAttachInfo attach,
      int renderingQueue = 0
      )
    {
        // A null attachment skips the dimple check, so the caller's type is used as given.
        if (attach != null)
        {
            if (AttachManager.IsDimple(attach.attachName))
            {
                mt = MaterialFactory.ToDimpleType(mt);
            }
        }
        // The queue value is passed through unchanged and defaults to 0.
        return MaterialFactory.CreateMaterialObject(mt, renderingQueue);
    }

    public static MaterialObject CreateMaterialObject(MaterialType mt, int renderingQueue = 0)
    {
        string materialName = MaterialFactory.GetMaterialName(mt);
        // The material name and queue go to the handler. Whether a material is built or reused is
        // decided inside CreateOrFindMaterial.
        return SingletonBase<MaterialHandler>.Instance.CreateOrFindMaterial(materialName, renderingQueue);
    }

    /// <summary>
    /// Each listed type has its own name from EncodedStrings. Any value not listed, including
    /// values added to the enum later, falls to the default name.
    /// </summary>
    private static string GetMaterialName(MaterialType mt)
    {
        switch (mt)
        {
            case MaterialType.GingivaUpper:
                return EncodedStrings.GetString157();
            case MaterialType.GingivaLower:
                return EncodedStrings.GetString158();
            case MaterialType.BoneUpper:
                return EncodedStrings.GetString159();
            case MaterialType.BoneLower:
                return EncodedStrings.GetString160();
            case MaterialType.ToothNormal:
                return EncodedStrings.GetString161();
            case MaterialType.ToothHover:
                return EncodedStrings.GetString162();
            case MaterialType.ToothSelected:
                return EncodedStrings.GetString163();
            case MaterialType.TranslucentGingivaUpper:
                return EncodedStrings.GetString164();
            case MaterialType.TranslucentGingivaLower:
                return EncodedStrings.GetString165();
            case MaterialType.TranslucentBoneUpper:
                return EncodedStrings.GetString166();
            case MaterialType.TranslucentBoneLower:
                return EncodedStrings.GetString167();
            case MaterialType.TranslucentToothNormal:
                return EncodedStrings.GetString168();
            case MaterialType.TranslucentToothHover:
                return EncodedStrings.GetString169();
            case MaterialType.TranslucentToothSelected:
                return EncodedStrings.GetString170();
            case MaterialType.PonticNormal:
                return EncodedStrings.GetString171();
            case MaterialType.PonticHover:
                return EncodedStrings.GetString172();
            case MaterialType.PonticSelected:
                return EncodedStrings.GetString173();
            case MaterialType.AttachNormal:
                return EncodedStrings.GetString174();
            case MaterialType.AttachHover:
                return EncodedStrings.GetString175();
            case MaterialType.AttachSelected:
                return EncodedStrings.GetString176();
            case MaterialType.AttachDimpleNormal:
                return EncodedStrings.GetString177();
            case MaterialType.AttachDimpleHover:
                return EncodedStrings.GetString178();
            case MaterialType.AttachDimpleSelected:
                return EncodedStrings.GetString179();
            // Reached by every MaterialType not matched above.
            default:
                return EncodedStrings.GetString180();
        }
    }

    /// <summary>
    /// Only the three plain attachment states have dimple counterparts. Every other type, including
    /// types that are already dimple, is returned as is, so the call is a no-op for them.
    /// </summary>
    private static MaterialType ToDimpleType(MaterialType mt)
    {
        switch (mt)
        {
            case MaterialType.AttachNormal:
                return MaterialType.AttachDimpleNormal;
            case MaterialType.AttachHover:
                return MaterialType.AttachDimpleHover;
            case MaterialType.AttachSelected:
                return MaterialType.AttachDimpleSelected;
            default:
                return mt;
        }
    }

    /// <summary>
    /// Each flag affects only its own tissue: TrsGingiva for gingiva, TrsBone for bone, TrsTooth
    /// for the three tooth states. For example, ToothSelected with a view containing TrsTooth
    /// yields TranslucentToothSelected. The same type with only TrsBone set stays ToothSelected.
    /// HasFlag needs all bits of the named flag to be set in vt.
    /// </summary>
    public static MaterialObject CreateMaterialForView(MaterialType mt, ViewType vt, int renderQueue = 0)
    {
        if (mt == MaterialType.GingivaUpper)
        {
            if (vt.HasFlag(ViewType.TrsGingiva)) return MaterialFactory.CreateMaterialObject(MaterialType.TranslucentGingivaUpper, renderQueue);
            else return MaterialFactory.CreateMaterialObject(MaterialType.GingivaUpper, renderQueue);
        }
        else if (mt == MaterialType.GingivaLower)
        {
            if (vt.HasFlag(ViewType.TrsGingiva)) return MaterialFactory.CreateMaterialObject(MaterialType.TranslucentGingivaLower, renderQueue);
            else return MaterialFactory.CreateMaterialObject(MaterialType.GingivaLower, renderQueue);
        }
        else if (mt == MaterialType.BoneUpper)
        {
            if (vt.HasFlag(ViewType.TrsBone)) return MaterialFactory.CreateMaterialObject(MaterialType.TranslucentBoneUpper, renderQueue);
            else return MaterialFactory.CreateMaterialObject(MaterialType.BoneUpper, renderQueue);
        }
        else if (mt == MaterialType.BoneLower)
        {
            if (vt.HasFlag(ViewType.TrsBone)) return MaterialFactory.CreateMaterialObject(MaterialType.TranslucentBoneLower, renderQueue);
            else return MaterialFactory.CreateMaterialObject(MaterialType.BoneLower, renderQueue);
        }
        else if (mt == MaterialType.ToothNormal)
        {
            if (vt.HasFlag(ViewType.TrsTooth)) return MaterialFactory.CreateMaterialObject(MaterialType.TranslucentToothNormal, renderQueue);
            else return MaterialFactory.CreateMaterialObject(MaterialType.ToothNormal, renderQueue);
        }
        else if (mt == MaterialType.ToothHover)
        {
            if (vt.HasFlag(ViewType.TrsTooth)) return MaterialFactory.CreateMaterialObject(MaterialType.TranslucentToothHover, renderQueue);
            else return MaterialFactory.CreateMaterialObject(MaterialType.ToothHover, renderQueue);
        }
        else if (mt == MaterialType.ToothSelected)
        {
            if (vt.HasFlag(ViewType.TrsTooth)) return MaterialFactory.CreateMaterialObject(MaterialType.TranslucentToothSelected, renderQueue);
            else return MaterialFactory.CreateMaterialObject(MaterialType.ToothSelected, renderQueue);
        }
        // Types without a translucent branch here fall through unchanged and ignore vt. These
        // include pontic, attachment, dimple and already translucent types. No dimple switch is
        // applied on this path.
        return MaterialFactory.CreateMaterialObject(mt, renderQueue);
    }

    /// <summary>
    /// Performs the same name lookup and handler call as CreateMaterialObject, with no adjustment
    /// of the type.
    /// </summary>
    public static MaterialObject CreateMaterialForType(MaterialType mt, int renderingQueue = 0)
    {
        string materialName = MaterialFactory.GetMaterialName(mt);
        return SingletonBase<MaterialHandler>.Instance.CreateOrFindMaterial(materialName, renderingQueue);
    }
}

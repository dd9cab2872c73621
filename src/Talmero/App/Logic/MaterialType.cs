/*
 * Numbers material variants from zero: gingiva and bone per jaw, tooth states, their translucent
 * forms, then pontic, attach and dimple.
 */
namespace Talmero.App.Logic {
    public enum MaterialType {
        GingivaUpper = 0,
        GingivaLower = 1,
        BoneUpper = 2,
        BoneLower = 3,
        ToothNormal = 4,
        ToothHover = 5,
        ToothSelected = 6,
        /// <summary>
        /// Entries 7 to 13 repeat the order of 0 to 6, so each translucent value is its opaque
        /// value plus seven.
        /// </summary>
        TranslucentGingivaUpper = 7,
        TranslucentGingivaLower = 8,
        TranslucentBoneUpper = 9,
        TranslucentBoneLower = 10,
        TranslucentToothNormal = 11,
        TranslucentToothHover = 12,
        TranslucentToothSelected = 13,
        PonticNormal = 14,
        PonticHover = 15,
        PonticSelected = 16,
        AttachNormal = 17,
        AttachHover = 18,
        AttachSelected = 19,
        AttachDimpleNormal = 20,
        AttachDimpleHover = 21,
        AttachDimpleSelected = 22,
    }
}

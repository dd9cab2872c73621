/*
 * Combinable bit flags naming model layers, most paired with a Trs bit.
 */
using System;

namespace Talmero.App.Logic {
    [Flags]
    public enum ViewType {
        None = 0,
        Gingiva = 1,
        TrsGingiva = 2,
        Bone = 4,
        TrsBone = 8,
        Tooth = 0x10,
        TrsTooth = 0x20,
        ToothMerged = 0x40,
        TrsToothMerged = 0x80,
        Attach = 0x100,
        TrsAttach = 0x200,
        Pontic = 0x400,
        TrsPontic = 0x800,
        IPR = 0x1000,
        Collision = 0x2000,
        UneruptedTeeth = 0x4000,
        /// <summary>
        /// Gingiva | Tooth.
        /// </summary>
        Simple = 0x11,
        /// <summary>
        /// 0x515 is Gingiva, Bone, Tooth, Attach and Pontic; 0xa2a is their Trs bits.
        /// </summary>
        AllSimple = 0x515,
        AllTranslucent = 0xa2a,
    }
}

/*
 * Pairs cached distance values and the opponent tooth list with two 64-bit hashes, one for self
 * and one for the opponent.
 */
using System;
using System.Collections.Generic;
using Talmero.Core;

namespace Talmero.App
{
    /// <summary>
    /// 교합 거리 캐시 엔트리
    /// </summary>
    [Serializable]
    public struct OcclusionCacheEntry
    {
        public double[] dist;
        public List<ToothId> opponentTeeth;
        public ulong selfHash;
        public ulong opponentHash;
    }
}

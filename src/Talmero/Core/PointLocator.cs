#define DEBUG
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talmero.Core
{
    /// <summary>
    /// Build an evenly divided grid of buckets used to geometrically organize points/cells (i.e., bucketing). 
    /// </summary>
    public class PointLocator : IProjection
    {
        private static readonly int gridSize = 50;
        private Vector3d[] _points;
        private bool _pointsChanged;
        private int _numberOfPointPerBuckets = 3;
        private bool _calculateAutoBounds = true;

        private Vector3d H;
        private Vector3d B;
        private Vector3d F;
        private Vector3i D;
        private int _sliceSize;
        private int _numberOfBuckets;
        private List<int>[] _hashTable;
        private PointLocatorBucketNeighbors findClosestBuckets = new PointLocatorBucketNeighbors();

        public PointLocator()
        {
            _points = null;
            _pointsChanged = false;
        }
        /// <summary>
        /// Returns an index into the internal copy of the points, or -1 when no points were ever
        /// set. First, rings of buckets grow outward until one holds a point. Then every bucket
        /// overlapping a sphere of the best distance so far is searched, because a point in a
        /// farther ring can lie closer than the first hit, for example near a bucket corner.
        /// </summary>
        public int FindClosestPoint(in Vector3d vertex)
        {
            if (!BuildLocator())
            {
                return -1;
            }

            int i;
            double dist;
            double dist2;
            int minLoc = -1;
            dist = double.MaxValue;
            
            int level;
            int subId;
            Vector3i ijk = new Vector3i();

            GetBucketIndices(in vertex, ref ijk);

            int[] subIds = new int[3];
            dist2 = double.MaxValue;

            minLoc = -1;
            dist = double.MaxValue;

            // Stops at the first level that yields any point, or once level reaches every grid
            // dimension.
            for (level = 0;
                (minLoc == -1) && (level < D.x || level < D.y || level < D.z);
                level++)
            {
                GetBucketNeighbors(findClosestBuckets, ijk, in D, level);

                for (i = 0; i < findClosestBuckets.GetNumberOfNeighbors(); i++)
                {
                    findClosestBuckets.FillPoint(i, subIds);
                    // Flattens (i, j, k) in x-fastest order. For D = (4, 3, 2), _sliceSize is 12,
                    // so (1, 2, 1) maps to 1 + 8 + 12 = 21.
                    subId = subIds[0] + subIds[1] * D.x + subIds[2] * _sliceSize;

                    if (_hashTable[subId] != null)
                    {
                        foreach (int j in _hashTable[subId])
                        {
                            var pt = vertex;
                            dist2 = pt.DistanceSquared(in _points[j]);

                            // The strict comparison keeps the earlier-visited point when distances
                            // tie.
                            if (dist2 < dist)
                            {
                                minLoc = j;
                                dist = dist2;
                            }
                        }
                    }
                }
            }
            
            // A distance of zero is an exact hit and nothing can be closer, so the second sweep is
            // skipped.
            if (dist > 0.0)
            {
                // With level 0, only the starting bucket is excluded, so buckets already searched
                // in the ring phase are visited again.
                GetOverlappingBuckets(findClosestBuckets, in vertex, ijk, Math.Sqrt(dist), 0);
                for (i = 0; i < findClosestBuckets.GetNumberOfNeighbors(); i++)
                {
                    findClosestBuckets.FillPoint(i, subIds);
                    subId = subIds[0] + subIds[1] * D.x + subIds[2] * _sliceSize;

                    if (_hashTable[subId] != null)
                    {
                        foreach (int j in _hashTable[subId])
                        {
                            var pt = vertex;
                            dist2 = pt.DistanceSquared(in _points[j]);

                            if (dist2 < dist)
                            {
                                minLoc = j;
                                dist = dist2;
                            }
                        }
                    }
                }
            }

            return minLoc;
        }
        
        public Vector3d Project(Vector3d vPoint)
        {
            var index = FindClosestPoint(vPoint);

            // If lookup fails, the input point is returned unchanged.
            if (index < 0)
            {
                TalmeroDebug.Log($"{vPoint} find closest point fail: {index}");
                return vPoint;
            }

            return _points[index];
        }

        /// <summary>
        /// Null or empty input keeps the previous points and grid. The input is copied, so later
        /// edits to the caller's array do not reach the grid. The rebuild waits for the next query
        /// or BuildGrid.
        /// </summary>
        public void SetPoints(Vector3d[] input)
        {
            if (input == null || input.Length < 1)
            {
                return;
            }

            _points = input.ToArray();
            _pointsChanged = true;
        }

        /// <summary>
        /// The sequence is enumerated exactly once.
        /// </summary>
        public void SetPoints(IEnumerable<Vector3d> input)
        {
            if (input == null)
            {
                return;
            }

            var list = new List<Vector3d>();
            foreach (var v in input)
            {
                list.Add(v);
            }

            if (list.Count == 0)
            {
                return;
            }

            _points = list.ToArray();
            _pointsChanged = true;
        }

        public void BuildGrid()
        {
            BuildLocator();
        }

        /// <summary>
        /// Rebuilds only after points change. Returns false only while no points have been set.
        /// </summary>
        private bool BuildLocator()
        {
            if (_points == null)
            {
                return false;
            }

            if (!_pointsChanged)
            {
                return true;
            }

            if (_hashTable != null)
            {
                _hashTable = null;
            }

            int[] div = new int[3];
            var bounds = GetPointsBound(_points);
            // This is integer division, so fewer than 3 points gives 0, which ComputeDivisions
            // raises to 1.
            var numBuckets = _points.Length / this._numberOfPointPerBuckets;
            // ComputeDivisions may widen flat axes of bounds, so it must run before ComputeFactors
            // reads them.
            div = ComputeDivisions(numBuckets, ref bounds);
            ComputeFactors(ref bounds, div);

            // Allocate memory for buckets
            this._numberOfBuckets = D[0] * D[1] * D[2];
            numBuckets = this._numberOfBuckets;

            var diag = bounds.Diagonal;
            H = new Vector3d(diag.x / D.x, diag.y / D.y, diag.z / D.z);
            this._hashTable = new List<int>[numBuckets];

            //  Loop over all input points; place each into appropriate _bucket
            findClosestBuckets = new PointLocatorBucketNeighbors();
            for (var vid = 0; vid < this._points.Length; ++vid)
            {
                var subId = this.GetBucketIndex(vid);

                var bucket = this._hashTable[subId];
                if (bucket == null)
                {
                    bucket = new List<int>(3);
                    this._hashTable[subId] = bucket;
                }

                bucket.Add(vid);
            }

            _pointsChanged = false;
            return true;
        }

        private AxisAlignedBox3d GetPointsBound(Vector3d[] points)
        {
            var maxX = double.MinValue;
            var maxY = double.MinValue;
            var maxZ = double.MinValue;
            var minX = double.MaxValue;
            var minY = double.MaxValue;
            var minZ = double.MaxValue;
            foreach (var p in points)
            {
                if (maxX < p.x) maxX = p.x;
                if (maxY < p.y) maxY = p.y;
                if (maxZ < p.z) maxZ = p.z;

                if (minX > p.x) minX = p.x;
                if (minY > p.y) minY = p.y;
                if (minZ > p.z) minZ = p.z;
            }

            return new AxisAlignedBox3d(minX, minY, minZ, maxX, maxY, maxZ);
        }

        private void ComputeFactors(ref AxisAlignedBox3d bounds, int[] ndivs)
        {
            var diag = bounds.Diagonal;
            this.H = new Vector3d(diag.x / ndivs[0], diag.y / ndivs[1], diag.z / ndivs[2]);
            // Bounds padding in ComputeDivisions keeps every axis length positive, so none of
            // these divisions is by zero. F stores reciprocals so that bucket lookup multiplies.
            this.F = new Vector3d(1 / this.H.x, 1 / this.H.y, 1 / this.H.z);
            this.B = bounds.Min;

            if (!_calculateAutoBounds)
            {
                D = Vector3i.One * gridSize;
            }
            else
            {
                this.D.x = ndivs[0];
                this.D.y = ndivs[1];
                this.D.z = ndivs[2];
            }

            this._sliceSize = this.D.x * this.D.y;
        }

        private int[] ComputeDivisions(int numBinaries, ref AxisAlignedBox3d bounds)
        {
            int[] div = new int[3];
            numBinaries = (numBinaries <= 0 ? 1 : numBinaries);
            int numDivs = 0;
            int maxDir = -1;
            int[] tmpDiv = new int[3];
            double maxLength = 0.0;
            var diag = bounds.Extents * 2;
            var size = diag[0] + diag[1] + diag[2];
            // An axis counts as flat when it is shorter than a thousandth of the mean axis length.
            // With sizes (10, 10, 0.001) the threshold is about 0.0067, so z is flat.
            var thresh = size * (1.0E-3f / 3.0f);

            //determine how to subdivide the three axes and how many divisions to create
            for (int i = 0; i < 3; i++)
            {
                if (diag[i] > maxLength)
                {
                    maxDir = i;
                    maxLength = diag[i];
                }

                if (diag[i] > thresh)
                {
                    tmpDiv[i] = 1;
                    numDivs++;
                }
                else
                {
                    tmpDiv[i] = 0;
                }
            }

            // all the work required to cover degenerate cases is done here
            if (numDivs < 1)
            {   // all points are located within thresh bounds
                // When every axis is flat, a single bucket is used, and the box grows by 0.5 on
                // each side so each axis is 1 long.
                div[0] = div[1] = div[2] = 1;
                bounds.Max = bounds.Max + Vector3d.One * 0.5f;
                bounds.Min = bounds.Min - Vector3d.One * 0.5f;
                return div;
            }

            //determine the number of divisions along each axis
            double ratio = numBinaries;
            ratio /= (tmpDiv[0] != 0 ? diag[0] / size : 1.0);
            ratio /= (tmpDiv[1] != 0 ? diag[1] / size : 1.0);
            ratio /= (tmpDiv[2] != 0 ? diag[2] / size : 1.0);
            ratio = Math.Pow(ratio, 1.0 / numDivs);

            for (int i = 0; i < 3; i++)
            {
                div[i] = tmpDiv[i] != 0 ? (int)Math.Floor(ratio * diag[i] / size) : 1;
                div[i] = (div[i] < 1 ? 1 : div[i]);
            }

            for (int i = 0; i < 3; i++)
            {
                div[i] = (div[i] < 1 ? 1 : div[i]);
            }

            //compare against numBinaries and lower #bins until we reach below it
            var total = div[0] * div[1] * div[2];
            // All axes shrink by one together until the product is at or below the target. Axes
            // already at 1 stay at 1.
            while (total > numBinaries)
            {
                for (int i = 0; i < 3; i++)
                {
                    div[i] = (div[i] > 1 ? div[i] - 1 : 1);
                }
                total = div[0] * div[1] * div[2];
            }

            //this addition expands the box ever so slightly to make sure
            //that points on the boundary are stay inside the locator
            var zeroLengthBoundsAdd = 0.5 * diag[maxDir] / div[maxDir];
            var pointsMin = bounds.Min;
            var pointsMax = bounds.Max;
            for (int i = 0; i < 3; i++)
            {
                if (tmpDiv[i] == 0)
                {
                    pointsMin[i] -= (float) zeroLengthBoundsAdd;
                    pointsMax[i] += (float) zeroLengthBoundsAdd;
                }
            }

            bounds.Min = pointsMin;
            bounds.Max = pointsMax;

            return div;
        }
        private int GetBucketIndex(int vid)
        {
            var vtx = this._points[vid];
            this.GetBucketIndices(vtx, out int i, out int j, out int k);
            return i + j * this.D.x + k * this._sliceSize;
        }

        private void GetBucketIndices(in Vector3d vertex, ref Vector3i ijk)
        {
            // Truncation plus clamping puts points outside the box, and points on its max face,
            // into the edge buckets.
            int i = (int) ((vertex.x - this.B.x) * this.F.x);
            int j = (int) ((vertex.y - this.B.y) * this.F.y);
            int k = (int) ((vertex.z - this.B.z) * this.F.z);

            ijk.x = (i < 0 ? 0 : (i >= this.D.x ? this.D.x - 1 : i));
            ijk.y = (j < 0 ? 0 : (j >= this.D.y ? this.D.y - 1 : j));
            ijk.z = (k < 0 ? 0 : (k >= this.D.z ? this.D.z - 1 : k));
        }

        private void GetBucketIndices(in Vector3d vertex, out int i, out int j, out int k)
        {
            i = (int) ((vertex.x - this.B.x) * this.F.x);
            j = (int) ((vertex.y - this.B.y) * this.F.y);
            k = (int) ((vertex.z - this.B.z) * this.F.z);

            i = (i < 0 ? 0 : (i >= this.D.x ? this.D.x - 1 : i));
            j = (j < 0 ? 0 : (j >= this.D.y ? this.D.y - 1 : j));
            k = (k < 0 ? 0 : (k >= this.D.z ? this.D.z - 1 : k));
        }

        /// <summary>
        /// Given a bucket (i,j,k) specification, return the buckets surrounding
        /// this one. This method is used to build a collection of neighboring points.
        ///
        /// "level" is the number of layers to extend the search. For example, level = 0
        /// means just the sub-bucket (i,j,k) specified; level = 1 means a 3x3x3 collection
        /// of sub-buckets, and so on. (This is also known as a Chebychev distance.) As you
        /// surround the sub-bucket with more layers, you can visit all sub-buckets sufficient
        /// to locate points within an entire radius.
        /// </summary>
        private void GetBucketNeighbors(PointLocatorBucketNeighbors buckets, Vector3i ijk, in Vector3i DD, int level)
        {
            Vector3i min = new Vector3i();
            Vector3i max = new Vector3i();

            buckets.Reset();
            
            if (level == 0)
            {
                buckets.InsertNextIds(ijk.x, ijk.y, ijk.z);
                return;
            }

            for(int i = 0; i < 3; i++)
            {
                // The search cube is clipped to the grid, so near edges fewer buckets are
                // returned.
                var minLevel = ijk[i] - level;
                var maxLevel = ijk[i] + level;

                min[i] = (minLevel > 0 ? minLevel : 0);
                max[i] = (maxLevel < (DD[i] - 1) ? maxLevel : DD[i] - 1);
            }

            for (int i = min.x; i <= max.x; i++)
            {
                for (var j = min.y; j <= max.y; j++)
                {
                    for (var k = min.z; k <= max.z; k++)
                    {
                        //only add in if on level of surrounding layers
                        if (i == (ijk.x + level) || i == (ijk.x - level) ||
                            j == (ijk.y + level) || j == (ijk.y - level) ||
                            k == (ijk.z + level) || k == (ijk.z - level))
                        {
                            buckets.InsertNextIds(i,j,k);
                        }
                    }
                }
            }
        }

        //this function takes as input the bucket that variable vtx is located in,
        //and the distance dist that we should look around, and returns a list
        //of buckets (specified by min/max ij/k values) that we should search across
        private void GetOverlappingBuckets(PointLocatorBucketNeighbors buckets, in Vector3d vtx, Vector3i ijk, double dist, int level)
        {
            buckets.Reset();

            // This box of half-width dist is clamped to the grid by GetBucketIndices. Buckets
            // within level of ijk are left out.
            var minPt = vtx - Vector3d.One*dist;
            GetBucketIndices(minPt, out int i1, out int j1, out int k1);

            var maxPt = vtx + Vector3d.One*dist;
            GetBucketIndices(maxPt, out int i2, out int j2, out int k2);

            for (int i = i1; i <= i2; i++)
            {
                for (var j = j1; j <= j2; j++)
                {
                    for (var k = k1; k <= k2; k++)
                    {
                        if ((i < ijk.x - level) || (i > ijk.x + level) ||
                            (j < ijk.y - level) || (j > ijk.y + level) ||
                            (k < ijk.z - level) || (k > ijk.z + level))
                        {
                            buckets.InsertNextIds(i,j,k);
                        }
                    }
                }
            }
        }        
    }
}

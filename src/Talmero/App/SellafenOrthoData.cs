/*
 * Holds the loaded sections of one case, together with where and how it was loaded, and frees them
 * as a unit through Dispose.
 */
using System;
using System.IO;
using Talmero.Core;

namespace Talmero.App
{
    [Serializable]
    public class SellafenOrthoData : IDisposable
    {
        public FixtureData upperFixtureData;
        public FixtureData lowerFixtureData;
        public CBCTInfo cbctData;
        public GenericData genericData;
        public PrepareData prepareData;
        public SegmentationData segmentationData;
        public AnalysisData analysisData;
        public TreatmentData treatmentData;

        public string loadWkHash = "";
        public string dataVersion = "";
        public string loadDirectory = "";

        /// <summary>
        /// Derived from loadDirectory rather than stored. With loadDirectory "case" it yields
        /// case/TreatmentData/Attachment/mesh joined with the platform separator, and an empty
        /// string when no directory is set.
        /// </summary>
        [TalmeroIgnore]
        public string CustomAttachDirectory
        {
            get
            {
                if (!string.IsNullOrEmpty(loadDirectory))
                    return Path.Combine(loadDirectory, "TreatmentData", "Attachment", "mesh");
                return "";
            }
        }

        /// <summary>
        /// Each section is disposed if present and then set to null, so a second call finds nothing
        /// left and does nothing.
        /// </summary>
        public void Dispose()
        {
            genericData?.Dispose();
            genericData = null;
            cbctData?.Dispose();
            cbctData = null;
            prepareData?.Dispose();
            prepareData = null;
            segmentationData?.Dispose();
            segmentationData = null;
            analysisData?.Dispose();
            analysisData = null;
            treatmentData?.Dispose();
            treatmentData = null;
            upperFixtureData?.Dispose();
            upperFixtureData = null;
            lowerFixtureData?.Dispose();
            lowerFixtureData = null;
        }
    }

    [Serializable]
    public class AnalysisData : IDisposable
    {
        /// <summary>
        /// There is nothing to release, so this is a no-op.
        /// </summary>
        public void Dispose() { }
    }
}

/*
 * Kind of treatment step; Origin, value 0, is the default.
 */
namespace Talmero.App
{
    public enum TreatmentStepType
    {
        Origin,
        Transform,
        NoUse,
        Attachment,
        ExtractionTooth,
        Pontic
    }
}

/*
 * Trigger kinds for a diagnosis entry; LiveDiagnosis is the only one.
 */
namespace IXVOTRA.Common.Enum
{
    public enum TriggerType
    {
        LiveDiagnosis,
    }
}

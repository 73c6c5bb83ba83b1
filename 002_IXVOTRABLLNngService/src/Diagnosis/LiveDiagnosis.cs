/*
 * Holds one process-wide ExceptionManager in a static, reassignable field.
 */
using Xmas12.Diagnosis;

namespace IXVOTRA.BLL.Diagnosis
{
    internal static class LiveDiagnosis
    {
        internal static ExceptionManager ExceptionMgr = new ExceptionManager();
    }
}

// Stand-in for Enterprise Library's Exception Handling block, which no registry here serves: only the
// member that the project calls. Every policy logs the exception and answers "notify rethrow".
namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling
{
    #region References

    using System;
    using System.Diagnostics;

    using Microsoft.Practices.EnterpriseLibrary.Logging;

    #endregion

    /// <summary>
    /// Applies the exception policies.
    /// </summary>
    public static class ExceptionPolicy
    {
        #region Methods

        /// <summary>
        /// Handles an exception under a policy: writes it through <see cref="Logger"/> under the policy's name.
        /// </summary>
        /// <param name="exceptionToHandle">The exception.</param>
        /// <param name="policyName">The policy name.</param>
        /// <returns><c>true</c>, the caller should rethrow, as a policy answers by default.</returns>
        public static bool HandleException(Exception exceptionToHandle, string policyName)
        {
            Logger.Write(exceptionToHandle, policyName, 0, 100, TraceEventType.Error, policyName);
            return true;
        }

        #endregion
    }
}

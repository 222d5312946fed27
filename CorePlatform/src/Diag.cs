using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Melbevia.Retail.IntegrationAgent.Platform
{
    /// <summary>
    /// Diagnostic helpers: method names for trace messages, enter/exit tracing and argument checks.
    /// </summary>
    public static class Diag
    {
        /// <summary>
        /// Returns "Class.Method" of the calling method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMethodName()
        {
            var method = new StackFrame(1, false).GetMethod();
            return (method.DeclaringType.Name + "." + method.Name);
        }

        public static void LogDebugEnter(ILogger log, string methodName)
        {
            log.Debug("{0} enter", methodName);
        }

        public static void LogDebugExit(ILogger log, string methodName)
        {
            log.Debug("{0} exit", methodName);
        }

        /// <summary>
        /// Throws ArgumentNullException, named after the argument, when () => argument yields null.
        /// </summary>
        public static void CheckArgumentNull<T>(Expression<Func<T>> argument)
        {
            if (argument.Compile()() == null)
            {
                var member = argument.Body as MemberExpression;
                throw new ArgumentNullException(member != null ? member.Member.Name : argument.Body.ToString());
            }
        }
    }
}

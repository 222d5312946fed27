using System;

namespace Melbevia.Retail.IntegrationAgent.Platform
{
    /// <summary>
    /// Marks a field as accessed only under the named lock ("self" = the field itself).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class GuardedByAttribute : Attribute
    {
        public GuardedByAttribute(string lockName)
        {
            LockName = lockName;
        }

        public string LockName { get; private set; }
    }

    /// <summary>
    /// Marks a lock object as guarding the named member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class GuardsAttribute : Attribute
    {
        public GuardsAttribute(string memberName)
        {
            MemberName = memberName;
        }

        public string MemberName { get; private set; }
    }

    /// <summary>
    /// Marks a type or member as not safe for use from several threads.
    /// </summary>
    public class ThreadUnsafeAttribute : Attribute
    {
        public ThreadUnsafeAttribute(string reason)
        {
            Reason = reason;
        }

        public string Reason { get; private set; }
    }

    /// <summary>
    /// Code review notes on a type or member.
    /// </summary>
    public class CodeQualityAttribute : Attribute
    {
        public string Author { get; set; }

        public string DateCreated { get; set; }

        public bool NeedsRewriteForTestability { get; set; }
    }
}

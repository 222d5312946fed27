/*
 * Adapts an IOperator to IIdentity. A null operator yields an unauthenticated identity named
 * "UNSIGNED", and GetThreadIdentity fetches such an identity from the thread's current principal.
 */
using System.Security.Principal;
using System.Threading;

namespace Melbevia.Platform.Security
{
    public class OperatorIdentity : IIdentity
    {
        private IOperator m_Operator;
        private string m_DomainAlias;
    
        public OperatorIdentity(IOperator oper)
        {
            m_Operator = oper;
            // Every new identity starts with the alias "default" until a caller sets DomainAlias.
            m_DomainAlias = "default";
        }

        #region IIdentity

        public bool IsAuthenticated
        {
            get { return (m_Operator != null); }
        }

        public string Name
        {
            get
            {
                return (m_Operator == null) ? "UNSIGNED" : m_Operator.OperatorName;
            }
        }

        public string AuthenticationType
        {
            get { return "Custom Authentication"; }
        }

        #endregion

        public IOperator Operator
        {
            get { return m_Operator; }
        }

        public string DomainAlias
        {
            get { return m_DomainAlias; }
            set { m_DomainAlias = value; }
        }

        #region Static Methods
        public static OperatorIdentity GetThreadIdentity()
        {
            OperatorIdentity svoIdentity = null;

            IPrincipal threadPrincipal = Thread.CurrentPrincipal;

            if (threadPrincipal != null)
            {
                // The "as" cast gives null when the principal carries any other IIdentity, so
                // callers get null both for that case and when there is no principal.
                svoIdentity = threadPrincipal.Identity as OperatorIdentity;
            }

            return svoIdentity;
        }

        #endregion
    }
}

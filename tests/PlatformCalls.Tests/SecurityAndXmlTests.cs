/*
 * Covers three helpers. Encryption turns a string into a different one that Decrypt turns back.
 * OperatorIdentity, once set in a GenericPrincipal on Thread.CurrentPrincipal, is found again by
 * GetThreadIdentity. XmlHelper reads attributes, child node values with defaults, and ISO 8601
 * dates with milliseconds.
 */
using System;
using System.Globalization;
using System.Security.Principal;
using System.Threading;
using System.Xml;
using Melbevia.Platform.Security;
using Melbevia.Platform.Xml;
using Xunit;

public class SecurityAndXmlTests
{
    [Fact]
    public void EncryptedTextDecryptsToTheClearText()
    {
        string crypted = Encryption.Encrypt("Password 123!");

        Assert.NotEqual("Password 123!", crypted);
        Assert.Equal("Password 123!", Encryption.Decrypt(crypted));
        // Accented letters and the euro sign check that non-ASCII text survives the round trip.
        Assert.Equal("Crème brûlée 5 €", Encryption.Decrypt(Encryption.Encrypt("Crème brûlée 5 €")));
    }

    /// <summary>
    /// Fixed values (id 7, name MGR, invariant culture, no features) that the identity assertions
    /// compare against.
    /// </summary>
    private class Operator : IOperator
    {
        public long OperatorId { get { return 7; } }
        public string OperatorName { get { return "MGR"; } }
        public CultureInfo Culture { get { return CultureInfo.InvariantCulture; } }
        public string CustomerId { get; set; }
        public bool HasFeature(string featureId) { return false; }
    }

    [Fact]
    public void OperatorIdentityIsFoundOnTheThreadPrincipal()
    {
        IPrincipal prior = Thread.CurrentPrincipal;
        try
        {
            // The identity is wrapped in a principal with no roles; GetThreadIdentity is expected
            // to find it on the current thread.
            Thread.CurrentPrincipal = new GenericPrincipal(new OperatorIdentity(new Operator()), new string[0]);
            OperatorIdentity identity = OperatorIdentity.GetThreadIdentity();

            Assert.Equal("MGR", identity.Name);
            Assert.True(identity.IsAuthenticated);
            Assert.Equal(7, identity.Operator.OperatorId);
        }
        finally
        {
            // The principal belongs to the thread, so it is restored for whatever runs next on the
            // same thread.
            Thread.CurrentPrincipal = prior;
        }
    }

    [Fact]
    public void XmlHelperReadsNodesAttributesAndDates()
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<Package Type='Sale'><Created>2024-03-05T10:20:30.25</Created></Package>");

        Assert.Equal("Sale", XmlHelper.FindAttributeValue(doc.DocumentElement, "Type", "none"));
        Assert.Equal("none", XmlHelper.FindNodeValue(doc.DocumentElement, "Missing", "none"));
        // The fraction ".25" in the Created value is read as 250 milliseconds; the two-argument
        // FindNodeValue is used because the node exists.
        Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30, 250),
            XmlHelper.GetISO8601MilliDate(XmlHelper.FindNodeValue(doc.DocumentElement, "Created")));
    }
}

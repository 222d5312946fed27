/*
 * Marks this assembly as holding the entity classes of the IntegrationAgentModel, so that Entity Framework
 * loads them by their Edm attributes, and declares the relationship between a package type and its inbound
 * packages that the navigation properties RCPackageInbound.RCPackageType and RCPackageType.RCPackageInbounds
 * name (a foreign key: RCPackageInbound.PackageTypeId).
 */
using System.Data.Metadata.Edm;
using System.Data.Objects.DataClasses;
using Melbevia.Retail.IntegrationAgent.Runtime.DataModel;

[assembly: EdmSchema]
[assembly: EdmRelationship("IntegrationAgentModel", "RCPackageTypeRCPackageInbound",
    "RCPackageType", RelationshipMultiplicity.ZeroOrOne, typeof(RCPackageType),
    "RCPackageInbound", RelationshipMultiplicity.Many, typeof(RCPackageInbound), true)]

/*
 * A domain and its domain controllers, stored as a nested document tree under stat type "domain"
 * without the storage argument. DomainInfo links up through Parent and down through Childrens. Its
 * role owner properties and DomainControllerInfos hold DomainControllerInfo records. Nested
 * mapping keeps each object's fields together, so a query on one controller's Name and IPAddress
 * matches within that same controller and not across two of them.
 */
using System;
using System.Collections.Generic;
using Nest;

namespace CYRORIO.Stat.Models.Entities
{
    using CYRORIO.Stat.Models.Attributes;

    [StatType("domain")]
    public class DomainInfo
    {
        /// <summary>
        /// Both lists start empty, so a new DomainInfo reads DomainControllerInfos and Childrens as
        /// empty lists, not null; the setters can still replace them with null.
        /// </summary>
        private List<DomainControllerInfo> _domainControllerInfoCollection = new List<DomainControllerInfo>();
        private List<DomainInfo> _childrenCollection = new List<DomainInfo>();

        [Nest.Keyword(Normalizer = "lowercase")]
        [Nest.PropertyName(nameof(Name))]
        public string Name { get; set; }

        [Nest.Nested]
        [Nest.PropertyName(nameof(Parent))]
        public DomainInfo Parent { get; set; }

        [Nest.Nested]
        [Nest.PropertyName(nameof(RidRoleOwner))]
        public DomainControllerInfo RidRoleOwner { get; set; }

        [Nest.Nested]
        [Nest.PropertyName(nameof(InfrastructureRoleOwner))]
        public DomainControllerInfo InfrastructureRoleOwner { get; set; }

        [Nest.Nested]
        [Nest.PropertyName(nameof(DomainControllerInfos))]
        public List<DomainControllerInfo> DomainControllerInfos
        {
            get => _domainControllerInfoCollection;
            set => _domainControllerInfoCollection = value;
        }

        /// <summary>
        /// DomainModeLevel holds the numeric form and DomainMode the text form, each with its own
        /// mapping.
        /// </summary>
        [Nest.Number(NumberType.Integer, Name = nameof(DomainModeLevel))]
        public int DomainModeLevel { get; set; }

        [Nest.Keyword(Normalizer = "lowercase")]
        [Nest.PropertyName(nameof(DomainMode))]
        public string DomainMode { get; set; }

        [Nest.Nested]
        [Nest.PropertyName(nameof(Childrens))]
        public List<DomainInfo> Childrens
        {
            get => _childrenCollection;
            set => _childrenCollection = value;
        }

        [Nest.Nested]
        [Nest.PropertyName(nameof(PdcRoleOwner))]
        public DomainControllerInfo PdcRoleOwner { get; set; }
    }

    public class DomainControllerInfo
    {
        [Nest.Keyword(Normalizer = "lowercase")]
        [Nest.PropertyName(nameof(Name))]
        public string Name { get; set; }

        /// <summary>
        /// Roles has no Nest type attribute, so its field mapping is inferred from List&lt;int&gt;;
        /// the list likewise starts empty rather than null.
        /// </summary>
        private List<int> _rolesCollection = new List<int>();
        [Nest.PropertyName(nameof(Roles))]
        public List<int> Roles
        {
            get => _rolesCollection;
            set => _rolesCollection = value;
        }

        [Nest.Keyword(Normalizer = "lowercase")]
        [Nest.PropertyName(nameof(IPAddress))]
        public string IPAddress { get; set; }

        /// <summary>
        /// A long field so the full 64-bit range is stored.
        /// </summary>
        [Nest.Number(NumberType.Long, Name = nameof(HighestCommittedUsn))]
        public long HighestCommittedUsn { get; set; }

        /// <summary>
        /// strict_date_optional_time accepts an ISO 8601 date with or without a time part.
        /// </summary>
        [Nest.Date(Name = nameof(CurrentTime), Format = "strict_date_optional_time")]
        public DateTime CurrentTime { get; set; }

        [Nest.Keyword(Normalizer = "lowercase")]
        [Nest.PropertyName(nameof(SiteName))]
        public string SiteName { get; set; }
    }
}

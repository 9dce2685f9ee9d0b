/*
 * Reads the Active Directory domain this machine belongs to and turns it into DomainInfo objects
 * for the "ScheduledCall" and "GetInfo" handlers. GetCurrentDomainInfo reads the current domain,
 * then CreateDomainInfo builds a tree of it: the chain of parents upwards, every child downwards,
 * the role owners and the domain controllers, each controller copied by
 * CreateDomainControllerInfo. Each read also overwrites the LastFound properties.
 */
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;

namespace CYRORIO.Plugins.Shared.Domain
{

    public class Domain : CYRORIO.DataProvider.DataProvider
    {
        public Domain(Common common, bool localProvider) : base(common, localProvider)
        {
            MakeSynchronousExceptGroup = true;
        }

        public override void Initialization()
        {
        }

        public override void Terminate()
        {
        }

        public override void RegisterHandlers()
        {
            // Both handlers return a one-element list whose element is null when ReadDomain
            // reports no domain.
            RegisterHandler("ScheduledCall", (command, response) => new List<DomainInfo> { GetCurrentDomainInfo() });
            RegisterHandler("GetInfo", (command, response) => new List<DomainInfo> { GetCurrentDomainInfo() });
        }


        /// <summary>
        /// Set only by ReadDomain, so this always holds the current domain, or null.
        /// </summary>
        public System.DirectoryServices.ActiveDirectory.Domain LastFoundDomain { get; private set; }
        /// <summary>
        /// Set for every domain visited while building the tree, so after a full build it holds the
        /// controllers of the last domain processed, not necessarily those of the current domain.
        /// </summary>
        public DomainControllerCollection LastFoundDomainControllerCollection { get; private set; }


        public DomainInfo GetCurrentDomainInfo()
        {
            if (ReadDomain(out System.DirectoryServices.ActiveDirectory.Domain domine))
            {
                return CreateDomainInfo(domine);
            }
            return null;
        }


        /// <summary>
        /// Returns true only when a non-null domain was read; exceptions go to LogErrorAndThrow
        /// with a fixed message.
        /// </summary>
        private bool ReadDomain(out System.DirectoryServices.ActiveDirectory.Domain domine)
        {
            domine = null;

            try
            {
                domine = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain();
                // Assigned before the null check, so a null result also clears the property.
                LastFoundDomain = domine;

                if (domine != null)
                    return true;
            }
            catch (Exception ex)
            {
                LogErrorAndThrow(ex, "Domain not found");
            }

            return false;
        }

        /// <summary>
        /// Parents are built with withChildren false but keep withParent, so the walk climbs to the
        /// root. Children are built with withParent false but keep withChildren, so the walk
        /// descends to the leaves. Example: for b.a, Parent is a with no children, and each child
        /// of b.a has a null Parent.
        /// </summary>
        public DomainInfo CreateDomainInfo(System.DirectoryServices.ActiveDirectory.Domain domain, bool withParent = true, bool withChildren = true)
        {
            if (domain == null)
                return null;

            DomainInfo domainInfo = new DomainInfo
            {
                Name = domain.Name,
                // The parent is walked upwards only and each child downwards only, so the walk ends.
                Parent = withParent ? CreateDomainInfo(domain.Parent, withChildren: false) : null,
                RidRoleOwner = CreateDomainControllerInfo(domain.RidRoleOwner),
                InfrastructureRoleOwner = CreateDomainControllerInfo(domain.InfrastructureRoleOwner),
                DomainModeLevel = domain.DomainModeLevel
            };

            // Stored as the enum member's name; Enum.GetName gives null for a value with no named
            // member.
            domainInfo.DomainMode = Enum.GetName(typeof(DomainMode), domain.DomainMode);

            // The empty array lets one loop serve both cases, since both operands are IEnumerable.
            foreach (System.DirectoryServices.ActiveDirectory.Domain childDomain in withChildren ? domain.Children : (System.Collections.IEnumerable)Array.Empty<object>())
            {
                domainInfo.Childrens.Add(CreateDomainInfo(childDomain, withParent: false));
            }

            domainInfo.PdcRoleOwner = CreateDomainControllerInfo(domain.PdcRoleOwner);

            // A failed controller lookup is logged and skipped, so the domain is still returned
            // without controllers.
            if (ReadDomainControllerCollection(domain, out DomainControllerCollection dccoll))
            {
                foreach (System.DirectoryServices.ActiveDirectory.DomainController dc in dccoll)
                {
                    domainInfo.DomainControllerInfos.Add(CreateDomainControllerInfo(dc));
                }

            }
            return domainInfo;
        }

        private bool ReadDomainControllerCollection(System.DirectoryServices.ActiveDirectory.Domain domain, out DomainControllerCollection domainControllerCollection)
        {
            domainControllerCollection = null;
            try
            {
                // The domain is non-null when called from CreateDomainInfo, which returns early on
                // null.
                LastFoundDomainControllerCollection = domain?.FindAllDomainControllers();
                domainControllerCollection = LastFoundDomainControllerCollection;
                return true;
            }
            catch (Exception ex)
            {
                Error(ex);
            }

            return false;
        }
        /// <summary>
        /// A null controller yields an empty DomainControllerInfo rather than null, so role-owner
        /// fields are never null.
        /// </summary>
        public DomainControllerInfo CreateDomainControllerInfo(System.DirectoryServices.ActiveDirectory.DomainController domainController)
        {
            if (domainController == null)
                return new DomainControllerInfo();

            DomainControllerInfo info = new DomainControllerInfo
            {
                Name = domainController.Name
            };

            foreach (System.DirectoryServices.ActiveDirectory.ActiveDirectoryRole role in domainController.Roles)
            {
                // Roles are kept as the integer values of ActiveDirectoryRole.
                info.Roles.Add((int)role);
            }

            info.IPAddress = domainController.IPAddress;
            info.HighestCommittedUsn = domainController.HighestCommittedUsn;
            info.CurrentTime = domainController.CurrentTime;

            return info;
        }
    }
}

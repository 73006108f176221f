/*
 * Static helpers that decide what happens to platform objects when a project or experiment closes,
 * or when neither does. Platform objects are looked up by name through the IPlatformObjectAccess
 * service taken from the global service provider. RemoveObsoletePlatforms and
 * SetPlatformMembershipProperties copy the current platform names and call the per-name methods
 * for each one. RemovePlatformIfObsolete combines project and experiment membership with the
 * closing flags and calls DestroyPlatformIfDisconnected, which checks seekers and connection state
 * before destroying. When a platform is not removed, its device membership property and that of
 * its group children is updated instead.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using torneTec.PlatformManagement.Automation;

using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.Automation;
using torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib;
using torneTec.Common.InterfaceDefinitions.DeviceInterfacesEnums;
using torneTec.Common.ServiceProviderInterfaces;

namespace torneTec.PlatformManagement.FeatureProvider
{
    public static class PlatformHelper
    {
        /// <summary>
        /// Outcomes, traced: projectClosing tries to destroy every platform, with no Disconnect
        /// call first. experimentClosing disconnects and destroys only a platform that is in the
        /// experiment but not in the project. With neither flag set, a platform found in exactly
        /// one of project or experiment is disconnected and destroyed, while one found in both or
        /// in neither is left alone. The return value is whatever DestroyPlatformIfDisconnected
        /// reported.
        /// </summary>
        public static bool RemovePlatformIfObsolete(string platformName, IFeatureManager featureManager,
            bool experimentClosing, bool projectClosing)
        {
            // analyze current association of platform object
            // and decide by this the further trace of action

            // result
            bool bRemoved = false;

            // get current project state
            IPlatformObject oPlatformObject = PlatformHelper.GetPlatformObject(platformName);
            // The object comes from GetPlatformObject and may be null; it is passed on to both
            // membership checks as it was returned.
            bool bIsPlatformInProject = ProjectExperimentHelper.IsPlatformInProject(oPlatformObject);
            bool bIsPlatformInExperiment = ProjectExperimentHelper.IsPlatformInExperiment(oPlatformObject);
            
            // process different cases
            if (projectClosing)
                bRemoved = DestroyPlatformIfDisconnected(platformName);  // disconnect platform and delete, if project closes

            else if (experimentClosing)
            {
                // experiment closes
                // platform in experiment and not in project -> disconnect and delete platform
                if (bIsPlatformInProject == false && bIsPlatformInExperiment == true)
                {
                    // before destroying the platform, disconnect platform
                    (oPlatformObject as IBasePlatform).Disconnect();

                    bRemoved = DestroyPlatformIfDisconnected(platformName);
                }
            }
            else
            {
                // neither experiment nor project closes
                // platform in experiment and not in project -> disconnect and delete platform
                if (bIsPlatformInProject == false && bIsPlatformInExperiment == true)
                {
                    // before destroying the platform, disconnect platform
                    (oPlatformObject as IBasePlatform).Disconnect();

                    bRemoved = DestroyPlatformIfDisconnected(platformName);
                }

                else if ((bIsPlatformInProject == true || bIsPlatformInExperiment == true))
                {
                    // Together with the inner check, this nesting reduces to "in project but not
                    // in experiment". For example, project=true and experiment=false leads to
                    // destruction, while project=true and experiment=true leads to nothing.
                    if (bIsPlatformInProject == false || bIsPlatformInExperiment == false)    // not both
                    {
                        if (bIsPlatformInProject == true && bIsPlatformInExperiment == false)
                        {
                            // before destroying the platform, disconnect platform
                            (oPlatformObject as IBasePlatform).Disconnect();

                            bRemoved = DestroyPlatformIfDisconnected(platformName);
                        }
                    }
                }
            }


            // experiment membership states of the corresponding platform objects            

            if (bRemoved == false)
                SetPlatformMembershipProperty(platformName, experimentClosing, projectClosing);

            // False also covers a destroy attempt that DestroyPlatformIfDisconnected refused, and
            // in that case the membership has just been updated above.
            return bRemoved;
        }

        /// <summary>
        /// With neither flag set, the per-name method changes nothing, so this call only has an
        /// effect when a project or experiment closes.
        /// </summary>
        public static void SetPlatformMembershipProperties(IFeatureManager featureManager, bool experimentClosing, bool projectClosing)
        {
            // get all platform objects
            IPlatformObjectAccess poAccess = featureManager.GetPlatformObjectAccess() as IPlatformObjectAccess;

            if (poAccess != null)
            {
                Dictionary<string, IPlatformObject> allPlatformInstances = poAccess.GetPlatformObjects() as Dictionary<string, IPlatformObject>;

                // The names are copied into a separate list first, so the loop does not enumerate
                // the live dictionary while the per-name calls run.
                ArrayList cleanKeys = new ArrayList(allPlatformInstances.Count);
                cleanKeys.AddRange(allPlatformInstances.Keys);
                foreach (string key in cleanKeys)
                {
                    SetPlatformMembershipProperty(key, experimentClosing, projectClosing);
                }
            }
        }

        /// <summary>
        /// projectClosing sets NotInUse on the platform and on its direct children.
        /// experimentClosing reads the current state: DeviceMembershipV1 becomes NotInUse,
        /// DeviceMembershipV2 becomes NotInUseDeleteRecommended, and any other value is left
        /// unchanged. With neither flag set nothing changes. Only the direct children of a group
        /// are updated, not deeper levels.
        /// </summary>
        public static void SetPlatformMembershipProperty(string platformName, bool experimentClosing, bool projectClosing)
        {
            IPlatformProperties platformProperties = PlatformHelper.GetPlatformObject(platformName) as IPlatformProperties;

            if (platformProperties != null)
            {
                if (projectClosing)
                {
                    // reset experiment membership state
                    // property = 0
                    platformProperties.SetProperty(PlatformProperty.DeviceMembership, DeviceMembershipValue.NotInUse);

                    // if container, also set children
                    if (platformProperties is IPlatformGroup)
                    {
                        foreach (IPlatformObject childPlatformObject in (platformProperties as IPlatformGroup).GetChildren())
                        {
                            IPlatformProperties childProperties = childPlatformObject as IPlatformProperties;

                            if (childProperties != null)
                            {
                                childProperties.SetProperty(PlatformProperty.DeviceMembership, DeviceMembershipValue.NotInUse);
                            }
                        }
                    }                    
                }
                else if (experimentClosing)
                {
                    // experiment closes
                    // depending on the current state of the platform object
                    // set experiment membership property

                    object state;
                    // The boxed state is compared below against the int values of the V1 and V2
                    // members.
                    platformProperties.GetProperty(PlatformProperty.DeviceMembership, out state);

                    if (state.Equals(DeviceMembershipValue.NotInUseDeleteRecommended) == false)
                    {
                        if (state.Equals((int)DeviceMembershipValue.DeviceMembershipV1))
                        {
                            platformProperties.SetProperty(PlatformProperty.DeviceMembership, DeviceMembershipValue.NotInUse);

                            // if container, also set children
                            if (platformProperties is IPlatformGroup)
                            {
                                foreach (IPlatformObject childPlatformObject in (platformProperties as IPlatformGroup).GetChildren())
                                {
                                    IPlatformProperties childProperties = childPlatformObject as IPlatformProperties;

                                    if (childProperties != null)
                                    {
                                        childProperties.SetProperty(PlatformProperty.DeviceMembership, DeviceMembershipValue.NotInUse);
                                    }
                                }
                            }
                        }
                        else if (state.Equals((int)DeviceMembershipValue.DeviceMembershipV2))
                        {
                            // Set the value of the platform configuration to 3 (platform is not in use, delete recommended)
                            platformProperties.SetProperty(PlatformProperty.DeviceMembership, DeviceMembershipValue.NotInUseDeleteRecommended);

                            // if container, also set children
                            if (platformProperties is IPlatformGroup)
                            {
                                foreach (IPlatformObject child in (platformProperties as IPlatformGroup).GetChildren())
                                {
                                    IPlatformProperties childProperties = child as IPlatformProperties;

                                    if (childProperties != null)
                                    {
                                        childProperties.SetProperty(PlatformProperty.DeviceMembership, DeviceMembershipValue.NotInUseDeleteRecommended);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// check for seekers referring to platform 'platformName'
        /// </summary>
        public static bool PlatformHasSeeker(string platformName, IPlatformObjectAccess platformAccess, out IPlatformObject seeker)
        {
            // Looks up the platform by name, then queries objects by type, passing 1 and the
            // platform's ProvidedPlatformType. If any are found, the result is true and the first
            // value in dictionary enumeration order is returned as the seeker. An unknown name
            // gives false with a null seeker.
            bool bHasSeeker = false;
            seeker = null;

            IPlatformObject platformObject = platformAccess.GetPlatformObject(platformName);

            if (platformObject != null)
            {
                Dictionary<string, IPlatformObject> poPlatform = platformAccess.GetPlatformObjectsByType(1, (long)platformObject.ProvidedPlatformType) as Dictionary<string, IPlatformObject>;

                if (poPlatform.Count > 0)
                {
                    bHasSeeker = true;

                    foreach (IPlatformObject seekerObject in poPlatform.Values)
                    {
                        seeker = seekerObject;
                        break;
                    }
                }
            }
            return bHasSeeker;
        }

        /// <summary>
        /// Returns true only if the service exists and every per-name call removed its platform.
        /// With zero platforms it returns true, and with no service it returns false. The &amp;=
        /// operator does not short-circuit, so every platform is still processed after a failure;
        /// for example, results true, false, true give false.
        /// </summary>
        public static bool RemoveObsoletePlatforms(IFeatureManager featureManager, bool experimentClosing, bool projectClosing)
        {
            bool bRemoved = false;

            IPlatformObjectAccess poAccess = featureManager.GetPlatformObjectAccess() as IPlatformObjectAccess;

            if (poAccess != null)
            {
                bRemoved = true;

                Dictionary<string, IPlatformObject> allPlatformInstances = poAccess.GetPlatformObjects() as Dictionary<string, IPlatformObject>;

                ArrayList cleanKeys = new ArrayList(allPlatformInstances.Count);
                cleanKeys.AddRange(allPlatformInstances.Keys);
                // Iterates over a copy of the names because destroying a platform happens while
                // the loop is running.
                foreach (string key in cleanKeys)
                {
                    bRemoved &= RemovePlatformIfObsolete(key, featureManager,
                        experimentClosing, projectClosing);
                }
            }
            return bRemoved;
        }



        /// <summary>
        /// Get first supported platform type
        /// </summary>
        /// <returns></returns>
        public static PlatformType GetFirstSupportedPlatformType()
        {
            // get platform object access service
            IPlatformObjectAccess poAccess = ServiceProviderHelper.ServiceProvider.GetService(typeof(IPlatformObjectAccess).GUID) as IPlatformObjectAccess;

            // get first supported platform type
            if (poAccess != null)
            {
                // Returns the first key in the enumeration order of SupportedPlatforms, cast to
                // PlatformType. If the service is missing or there are no keys, the method falls
                // through to the exception below.
                foreach (Object keyObj in poAccess.SupportedPlatforms.Keys)
                {
                    return (PlatformType)keyObj;                    
                }
            }
            // no supported platform type
            throw new Exception("no valid platform type found");
        }

        /// <summary>
        /// Scans the supported keys one by one, unboxing each as Int32, and returns false when the
        /// service is not available.
        /// </summary>
        public static bool IsPlatformSupported(int platformType)
        {
            bool result = false;

            IPlatformObjectAccess poAccess = ServiceProviderHelper.ServiceProvider.GetService(typeof(IPlatformObjectAccess).GUID) as IPlatformObjectAccess;

            // check the supported platform types
            if (poAccess != null)
            {
                foreach (Int32 key in poAccess.SupportedPlatforms.Keys)
                {
                    if (key.Equals(platformType))
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// bUnsure starts true, so the platform is destroyed unless all of these hold: the service
        /// exists, a seeker is found, the seeker's PoActive is true, and the platform is an
        /// IBasePlatform. In that case Connect is called to refresh the state, and destruction
        /// happens only if the state reads Disconnected. Example: an active seeker with state
        /// Connected gives bUnsure=false, so the method returns false without destroying.
        /// </summary>
        public static bool DestroyPlatformIfDisconnected(string platformName)
        {
            IPlatformObjectAccess poAccess = ServiceProviderHelper.ServiceProvider.GetService(typeof(IPlatformObjectAccess).GUID) as IPlatformObjectAccess;
            IPlatformObject platformObject;

            // checking for the seeker object related to this platform is always necessary to detect the "dirty isSLAVE" state
            // (the seeker object hasn't the primary link, to the platform object, anymore but the platform)

            // if seeker object related to platform does exist AND is in nonFallback-config, skip the deletion process.
            // Otherwise delete the platform always.
            // The platform will recreate the seeker in its fallback config.

            // check seekers state if support for seekers exists
            bool bUnsure = true;
            bool bDestroyed = false;
            // The && short-circuits, so platformObject, which holds the seeker and not the
            // platform, is read only after PlatformHasSeeker returned true.
            if (poAccess != null && PlatformHasSeeker(platformName, poAccess, out platformObject) && platformObject.PoActive)
            {
                IBasePlatform poBasePlatform = GetPlatformObject(platformName) as IBasePlatform;

                if (poBasePlatform != null)
                {
                    // make sure the connection state is up-to-date
                    poBasePlatform.Connect();
                    Object connState = poBasePlatform.GetPlatformState(PlatformStates.Connection);

                    // Unboxes the returned state as ConnectionState before comparing it with
                    // Disconnected.
                    bUnsure = ConnectionState.Disconnected.Equals((ConnectionState)connState);
                }
            }

            // only delete, if platform is really disconnected
            if (bUnsure)
            {
                bDestroyed = ((IPlatformObjectManager)poAccess).DestroyPlatform(platformName);
            }
            return bDestroyed;
        }

        /// <summary>
        /// The service is requested by the IPlatformObjectAccess GUID but must also implement
        /// IPlatformObjectManager; otherwise the result is null.
        /// </summary>
        public static IPlatformObject GetPlatformObject(string platformName)
        {
            IPlatformObject poPO = null;

            IPlatformObjectManager poManager = ServiceProviderHelper.ServiceProvider.GetService(typeof(IPlatformObjectAccess).GUID)
                as IPlatformObjectManager;

            if (poManager != null)
            {
                poPO = (poManager as IPlatformObjectAccess).GetPlatformObject(platformName);
            }
            return poPO;
        }

        /// <summary>
        /// find child element with matching displ node name
        /// </summary>
        public static string GetChildNodeName(torneTec.InterfaceDefinitions.PlatformManagement.IPlatformObject parent,
            string displayName)
        {
            // Walks the subnodes of the fixed parent node "Device" and compares each node's text
            // with displayName using ordinal, case-sensitive string.Equals. The first subnode is
            // checked, then up to 25 more, so at most 26 nodes are checked. The walk stops at a
            // match or when numberOfElements becomes -1.
            string childNodeName = null;

            INavigatorNodes nodes = parent.PoInternalInterfaces as INavigatorNodes;
            if (nodes != null)
            {
                string parentName = "Device";
                string nodeName = null;
                string nodeText;
                long numberOfElements = 0;

                nodes.GetFirstSubNode(parentName, ref numberOfElements, ref nodeName);
                nodes.GetNodeText(nodeName, out nodeText);

                if (nodeText.Equals(displayName))
                {
                    childNodeName = nodeName;
                }
                else
                {
                    // Caps the GetNextSubNode calls at 25; the loop condition is tested only after
                    // each node has been checked.
                    int nCount = 25;
                    do
                    {
                        nCount--;

                        nodeText = null;
                        nodeName = null;
                        nodes.GetNextSubNode(parentName, ref numberOfElements, ref nodeName);
                        nodes.GetNodeText(nodeName, out nodeText);

                        if (nodeText.Equals(displayName))
                        {
                            childNodeName = nodeName;
                        }
                    }
                    while ((numberOfElements != -1) && (childNodeName == null) && (nCount > 0));
                }
            }

            if (childNodeName != null)
                return childNodeName;

            // A miss, or a parent without INavigatorNodes, gives an empty string, so callers never
            // receive null.
            return "";
        }

    }  //PlatformHelper


}

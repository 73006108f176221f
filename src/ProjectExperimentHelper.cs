/*
 * Static helpers that reach the project manager through the global service provider and find,
 * create or test navigator items for platforms in the active project and its experiments. Most
 * lookups share one pattern: a fresh item from the project manager gets a type and a platform name
 * and serves as a probe for GetItem, where null means absent. The Is... checks and the list
 * builders rest on these probes, while the Create... methods build display items from a platform's
 * INavigatorNodes data. Two further helpers read a platform name from a serialization stream and
 * gather wizard pages from all components. A missing project manager, project or experiment makes
 * the helpers return null, false or an empty collection.
 */
using torneTec.Common.DataTypes;
using torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib;
using torneTec.Common.Serialization;
using torneTec.Common.ServiceProviderClient;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.ProjectExperimentInternalLib5;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace torneTec.PlatformManagement.FeatureProvider
{
    public static class ProjectExperimentHelper
    {
        /// <summary>
        /// Passed unchanged as the search flags of every GetItem probe in this class, so all
        /// lookups match items the same way.
        /// </summary>
        private const int s_ItemSearchFlags = 5;

        #region Navigator item helpers

        /// <summary>
        /// Builds a group-member item with the same steps as CreateNavigatorItemForPlatformObject,
        /// differing only in the item type and the flag it sets. Returns null when
        /// RequestNavigatorItem yields no item.
        /// </summary>
        public static IDSNavigatorItem4 CreateNavigatorItemForPlatformGroupMember(IPlatformObject platform, int iconOffset, int stateIconOffset)
        {
            IDSNavigatorItem4 navigatorItem = RequestNavigatorItem();
            if (navigatorItem != null)
            {
                navigatorItem.ComponentName = "PlatformManagement";
                navigatorItem.Name = platform.PoName;
                navigatorItem.UserDataUnknown = platform.PoInternalInterfaces;
                navigatorItem.Type = (int)DSRootNavigatorItemTypes.PM_GROUP_MEMBER;
                // ORed into the flags the new item already has, keeping any set by NewItem.
                navigatorItem.Flags |= (int)DSItemState.DSITEMSTATE_POWNER;
                navigatorItem.UserDataLong = (int)platform.ProvidedPlatformType;
                // Appended to the existing Targets text with no separator; for a platform named P
                // the item gains "Device::P".
                navigatorItem.Targets = navigatorItem.Targets + "Device::" + platform.PoName;

                int treeIconIndex = 0;
                int stateImageIndex = 0;
                string sDisplayName = "";

                // Without INavigatorNodes the item keeps the defaults: an empty display name, an
                // icon equal to iconOffset and state image 0.
                if (platform.PoInternalInterfaces is INavigatorNodes nodes)
                {
                    nodes.GetNodeTreeIcon("Device", out treeIconIndex);
                    nodes.GetNodeStateOverlay("Device", out stateImageIndex);

                    // Overlays for the two connection states are shifted by -4 and rebased onto
                    // the caller's state icon offset. Every other overlay collapses to the offset
                    // itself, so with an offset of 10 any other overlay yields 10.
                    if (stateImageIndex == (int)StateIconIndex.CONNECTED_TO_DEVICES || stateImageIndex == (int)StateIconIndex.CONNECTIONTODEVICESHUTDOWN)
                    {
                        stateImageIndex = stateImageIndex - 4 + stateIconOffset;
                    }
                    else
                    {
                        stateImageIndex = stateIconOffset;
                    }

                    nodes.GetNodeText("Device", out sDisplayName);
                }

                navigatorItem.DisplayName = sDisplayName;
                // Tree icons are rebased too: a tree icon of 3 with iconOffset 100 gives 103.
                navigatorItem.Icon = treeIconIndex + iconOffset;
                navigatorItem.StateImage = stateImageIndex;
            }
            return navigatorItem;
        }

        /// <summary>
        /// Returns null both when the project manager service is missing and when its new item is
        /// not an IDSNavigatorItem4.
        /// </summary>
        private static IDSNavigatorItem4 RequestNavigatorItem()
        {
            IDSNavigatorItem4 result = null;
            IDSProjectManager4 projectManager = ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSProjectManager).GUID) as IDSProjectManager4;

            if (projectManager != null)
            {
                result = projectManager.NewItem() as IDSNavigatorItem4;
            }
            return result;
        }

        /// <summary>
        /// Works like the group-member builder but types the item PLATFORM_TYPE and sets the
        /// deletable-only-in-managing-component flag; it requests its item inline rather than
        /// through RequestNavigatorItem.
        /// </summary>
        public static IDSNavigatorItem4 CreateNavigatorItemForPlatformObject(IPlatformObject platform, int iconOffset, int stateIconOffset)
        {
            IDSNavigatorItem4 result = null;

            IDSProjectManager4 projectManager = ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSProjectManager).GUID) as IDSProjectManager4;

            if (projectManager != null)
            {
                result = projectManager.NewItem() as IDSNavigatorItem4;       // Workaround needed, because projectManager.NewItem() has always returned generation 1 item
                if (result != null)
                {
                    result.ComponentName = "PlatformManagement";
                    result.Name = platform.PoName;
                    result.UserDataUnknown = platform.PoInternalInterfaces;
                    result.Type = (int)DSRootNavigatorItemTypes.PLATFORM_TYPE;
                    result.Flags |= (int)DSItemState.DSITEMSTATE_DELETEABLEONLYINMANAGINGCOMPONENT;
                    result.UserDataLong = (int)platform.ProvidedPlatformType;
                    result.Targets = result.Targets + "Device::" + platform.PoName;

                    int treeIconIndex = 0;
                    int stateImageIndex = 0;
                    string sDisplayName = "";

                    if (platform.PoInternalInterfaces is INavigatorNodes nodes)
                    {
                        nodes.GetNodeTreeIcon("Device", out treeIconIndex);
                        nodes.GetNodeStateOverlay("Device", out stateImageIndex);

                        if (stateImageIndex == (int)StateIconIndex.CONNECTED_TO_DEVICES || stateImageIndex == (int)StateIconIndex.CONNECTIONTODEVICESHUTDOWN)
                        {
                            stateImageIndex = stateImageIndex - 4 + stateIconOffset;
                        }
                        else
                        {
                            stateImageIndex = stateIconOffset;
                        }

                        nodes.GetNodeText("Device", out sDisplayName);
                    }

                    result.DisplayName = sDisplayName;
                    result.Icon = treeIconIndex + iconOffset;
                    result.StateImage = stateImageIndex;
                }
            }
            return result;
        }

        /// <param name="platform">The platform Object which shoud be removed from an experiment</param>
        public static void RemovePlatformFromActiveExperiment(IPlatformObject platform)
        {
            // Only a PLATFORM_TYPE item in the active experiment is removed. A null platform,
            // missing service, no active experiment or no matching item leave everything
            // unchanged.
            if (platform != null)
            {
                IDSProjectManager DSProjectManager = ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSProjectManager).GUID) as IDSProjectManager;

                if (DSProjectManager != null)
                {
                    IDSExperiment experiment = GetActiveExperiment();

                    if (experiment != null)
                    {
                        IDSNavigatorItem item = GetPlatformObjectsNavigatorItemInExperiment(platform, experiment, (int)DSRootNavigatorItemTypes.PLATFORM_TYPE);

                        if (item != null)
                        {
                            experiment.RemoveItem(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the item from the active project which represents the use of the name, e.g. global platform
        /// </summary>
        public static IDSNavigatorItem4 GetProjectGlobalPlatformItem(string platformName)
        {
            IDSProjectManager DSProjectManager = ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSProjectManager).GUID) as IDSProjectManager;

            if (DSProjectManager != null)
            {
                // Direct cast: a new item that is not IDSNavigatorItem4 throws
                // InvalidCastException here, whereas the Create... methods return null in that
                // case.
                IDSNavigatorItem4 item = (IDSNavigatorItem4)DSProjectManager.NewItem();

                if (item != null)
                {
                    item.Type = (int)DSRootNavigatorItemTypes.PLATFORM_TYPE;
                    item.Name = platformName;

                    IDSProject activeProject = DSProjectManager.GetActiveProject();

                    if (activeProject != null)
                    {
                        // The probe is searched in the active project rather than in an
                        // experiment; the result is null when no matching item exists.
                        return (IDSNavigatorItem4)activeProject.GetItem(item, s_ItemSearchFlags, 0);
                    }
                }
            }

            return null;
        }

        /// <summary> Get the RootItem of the current experiment </summary>
        public static IDSNavigatorItem GetPlatformManagementRootItem()
        {
            // The project manager is only checked for presence here; GetActiveExperiment fetches
            // it again on its own.
            if ((ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSProjectManager).GUID) as IDSProjectManager) != null)
            {
                IDSExperiment experiment = GetActiveExperiment();

                if (experiment != null)
                {
                    string compName = PlatformManagementConstants.GetComponentName();
                    // Root items are looked up by the component name with all spaces removed, so a
                    // name such as "A B" is searched as "AB".
                    string compNameWithoutSpaces = compName.Replace(" ", "");
                    return experiment.GetRootItem(compNameWithoutSpaces, "");
                }
            }
            return null;
        }

        public static IDSProject GetActiveProject()
        {
            IDSProjectManager DSProjectManager = ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSProjectManager).GUID) as IDSProjectManager;

            if (DSProjectManager != null)
            {
                return DSProjectManager.GetActiveProject();
            }

            return null;
        }

        /// <summary>
        /// Chains GetActiveProject; null at either step yields null.
        /// </summary>
        public static IDSExperiment GetActiveExperiment()
        {
            IDSProject activeProject = GetActiveProject();

            if (activeProject != null)
            {
                return activeProject.GetActiveExperiment();
            }
            return null;
        }

        public static string GetActiveExperimentsName()
        {
            IDSExperiment expAct = GetActiveExperiment();

            if (expAct != null)
            {
                return expAct.Name;
            }

            return null;
        }

        public static List<IPlatformObject> GetAllPlatformObjectsFromActiveExperiment(IFeatureManager featureManager)
        {
            IDSExperiment experiment = GetActiveExperiment();
            return GetAllPlatformObjectsFromExperiment(featureManager, experiment);
        }

        /// <summary>
        /// Keeps, in the dictionary's enumeration order, each known platform object whose
        /// PLATFORM_TYPE probe is found in the experiment. The result is never null: a null
        /// experiment, feature manager or project manager gives an empty list. With platforms A, B
        /// and C known and only B in the experiment, the list holds just B.
        /// </summary>
        public static List<IPlatformObject> GetAllPlatformObjectsFromExperiment(IFeatureManager featureManager, IDSExperiment experiment)
        {
            List<IPlatformObject> arecPlatformObject = new List<IPlatformObject>();

            if (experiment != null)
            {
                IDSProjectManager projectManager = ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSProjectManager).GUID) as IDSProjectManager;

                if (featureManager != null && experiment != null && projectManager != null)
                {
                    IPlatformObjectAccess accessPo = (IPlatformObjectAccess)featureManager.GetPlatformObjectAccess();
                    Dictionary<string, IPlatformObject> arecPO = accessPo.GetPlatformObjects() as Dictionary<string, IPlatformObject>;

                    foreach (IPlatformObject platformObject in arecPO.Values)
                    {
                        IDSNavigatorItem item = projectManager.NewItem();
                        if (item != null)
                        {
                            item.Type = (int)DSRootNavigatorItemTypes.PLATFORM_TYPE;
                            item.Name = platformObject.PoName;

                            IDSNavigatorItem naviItem = experiment.GetItem(item, s_ItemSearchFlags, 0);

                            if (naviItem != null)
                            {
                                arecPlatformObject.Add(platformObject);
                            }
                        }
                    }
                }
            }
            return arecPlatformObject;
        }

        /// <summary>
        /// Returns the item of the given type and name from the active experiment, or null when
        /// there is no experiment, service or match; the overload below fixes the type to
        /// PLATFORM_TYPE.
        /// </summary>
        public static IDSNavigatorItem4 GetPlatformItemFromActiveExperiment(string platformName, int itemType)
        {
            IDSNavigatorItem4 result = null;

            IDSExperiment experiment = GetActiveExperiment();

            if (experiment != null)
            {
                IDSProjectManager projectManager = ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSProjectManager).GUID) as IDSProjectManager;

                if (projectManager != null)
                {
                    IDSNavigatorItem4 item = (IDSNavigatorItem4)projectManager.NewItem();

                    if (item != null)
                    {
                        item.Name = platformName;
                        item.Type = itemType;

                        result = (IDSNavigatorItem4)experiment.GetItem(item, s_ItemSearchFlags, 0);
                    }
                }
            }
            return result;
        }

        public static IDSNavigatorItem4 GetPlatformItemFromActiveExperiment(string platformName)
        {
            return GetPlatformItemFromActiveExperiment(platformName, (int)DSRootNavigatorItemTypes.PLATFORM_TYPE);
        }

        /// <summary>
        /// Project-wide counterpart of GetAllPlatformObjectsFromExperiment: same filtering, but
        /// each probe is searched in the active project, and the list is empty when project,
        /// service or feature manager is missing.
        /// </summary>
        public static List<IPlatformObject> GetAllPlatformObjectsFromActiveProject(IFeatureManager featureManager)
        {
            List<IPlatformObject> arecPlatformObject = new List<IPlatformObject>();
            IDSProject project = GetActiveProject();
            IDSProjectManager projectManager = ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSProjectManager).GUID) as IDSProjectManager;

            if (featureManager != null && project != null && projectManager != null)
            {
                IPlatformObjectAccess accessPO = (IPlatformObjectAccess)featureManager.GetPlatformObjectAccess();
                Dictionary<string, IPlatformObject> arecPO = accessPO.GetPlatformObjects() as Dictionary<string, IPlatformObject>;

                foreach (IPlatformObject platformObject in arecPO.Values)
                {
                    IDSNavigatorItem item = projectManager.NewItem();
                    if (item != null)
                    {
                        item.Type = (int)DSRootNavigatorItemTypes.PLATFORM_TYPE;
                        item.Name = platformObject.PoName;

                        IDSNavigatorItem naviItem = project.GetItem(item, s_ItemSearchFlags, 0);

                        if (naviItem != null)
                        {
                            arecPlatformObject.Add(platformObject);
                        }
                    }
                }
            }
            return arecPlatformObject;
        }

        /// <summary>
        /// Same probe as GetPlatformItemFromActiveExperiment, searched in the active project
        /// instead.
        /// </summary>
        public static IDSNavigatorItem4 GetPlatformItemFromActiveProject(string platformName, int itemType)
        {
            IDSNavigatorItem4 result = null;

            IDSProject project = GetActiveProject();

            if (project != null)
            {
                IDSProjectManager projectManager = ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSProjectManager).GUID) as IDSProjectManager;

                if (projectManager != null)
                {
                    IDSNavigatorItem4 item = (IDSNavigatorItem4)projectManager.NewItem();

                    if (item != null)
                    {
                        item.Name = platformName;
                        item.Type = itemType;

                        result = (IDSNavigatorItem4)project.GetItem(item, s_ItemSearchFlags, 0);
                    }
                }
            }
            return result;
        }

        public static IDSNavigatorItem4 GetPlatformItemFromActiveProject(string platformName)
        {
            return GetPlatformItemFromActiveProject(platformName, (int)DSRootNavigatorItemTypes.PLATFORM_TYPE);
        }

        /// <summary>
        /// Reads the value at DeviceFactory, Device, DeviceConfiguration, DeviceName, PropertyValue
        /// and compares it case-sensitively with name. A null stream, or a value that is not a
        /// string, gives false. The name argument itself must not be null, since Equals is called
        /// on it.
        /// </summary>
        public static bool IsPlatformNameInStream(IDSSerialize stream, string name)
        {
            if (stream != null)
            {
                string platformFactorySectionName = "DeviceFactory";
                stream.OpenSection(ref platformFactorySectionName);

                string sDevicePlatformSectionName = "Device";
                stream.OpenSection(ref sDevicePlatformSectionName);

                string deviceConfigurationSectionName = "DeviceConfiguration";
                stream.OpenSection(ref deviceConfigurationSectionName);

                string deviceNameSectionName = "DeviceName";
                stream.OpenSection(ref deviceNameSectionName);

                string propertyValueSectionName = "PropertyValue";

                string deviceName = "";
                stream.ReadData(ref propertyValueSectionName, out object o);

                deviceName = o as string;

                if (name.Equals(deviceName))
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <param name="wizardPurpose">the WizardType of the requested pages</param>
        /// <returns> ICollection with the wizard IDs and the wizard page implementing classes </returns>
        public static ICollection QueryWizardPages(int wizardPurpose)
        {
            // Keys are page ids and values are page objects, one entry per pair a provider
            // returns.
            Dictionary<int, object> pageMap = new Dictionary<int, object>();

            IComponentServices componentServices = ServiceProviderHelper.ServiceProvider.GetService(typeof(IComponentServices).GUID) as IComponentServices;

            if (componentServices != null)
            {
                // Get components and collect the wizard pages of all providers
                ArrayList arecComponents = new ArrayList();
                // Every component is asked; those not implementing IDSProjectExperimentSupport are
                // skipped.
                componentServices.GetComponents(arecComponents);

                foreach (object feature in arecComponents)
                {
                    try
                    {
                        IDSProjectExperimentSupport pe = feature as IDSProjectExperimentSupport;
                        if (pe != null)
                        {
                            //The ProvideWizardPages method of IDSProjectExperimentSupport provides the pages related to the current the experiment's component that are needed by the navigator tree.
                            pe.ProvideWizardPages((WizardType)wizardPurpose, out Unknowns unknowns, out Longs ids);
                            if (unknowns != null && ids != null)
                            {
                                // Pairs ids with page objects by position up to the shorter list:
                                // 3 ids and 2 objects yield 2 entries.
                                for (int i = 0; i < ids.Count && i < unknowns.Count; ++i)
                                {
                                    // Dictionary.Add throws ArgumentException when two providers
                                    // return the same id. Only NotImplementedException is caught
                                    // below, so that exception leaves this method.
                                    pageMap.Add(ids.Item(i), unknowns.Item(i));
                                }
                            }
                        }
                    }
                    catch (NotImplementedException ex)
                    {
                        // A provider that does not implement ProvideWizardPages is traced and
                        // skipped; pages already collected from other providers are kept.
                        Trace.WriteLine(ex.ToString());
                    }
                }
            }

            return pageMap;
        }

        #endregion

        #region Navigator tree helpers

        /// <summary>
        /// With no active experiment the lookup receives null and the answer is false.
        /// </summary>
        public static bool IsPlatformInExperiment(IPlatformObject platformObject)
        {
            IDSExperiment experiment = GetActiveExperiment();

            if (GetPlatformObjectsNavigatorItemInExperiment(platformObject, experiment, (int)DSRootNavigatorItemTypes.PLATFORM_TYPE) != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the navigator item of the IPlatformObject with the given item type in the experiment
        /// </summary>
        public static IDSNavigatorItem GetPlatformObjectsNavigatorItemInExperiment(IPlatformObject platformObject, IDSExperiment experimentToBeSearched, int itemType)
        {
            // platformObject must not be null, since its PoName is read for the probe; a null
            // experiment returns null before that point.
            if (experimentToBeSearched != null)
            {
                IDSProjectManager projectManager = ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSProjectManager).GUID) as IDSProjectManager;

                if (projectManager != null)
                {
                    IDSNavigatorItem item = projectManager.NewItem();

                    if (item != null)
                    {
                        item.Type = itemType;
                        item.Name = platformObject.PoName;
                        IDSNavigatorItem foundItem = experimentToBeSearched.GetItem(item, s_ItemSearchFlags, 0);

                        if (foundItem != null)
                        {
                            return foundItem;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same test as IsPlatformInExperiment, but for the PM_GROUP_MEMBER item type.
        /// </summary>
        public static bool IsMPMemberInExperiment(IPlatformObject platformObject)
        {
            IDSExperiment experiment = GetActiveExperiment();

            if (GetPlatformObjectsNavigatorItemInExperiment(platformObject, experiment, (int)DSRootNavigatorItemTypes.PM_GROUP_MEMBER) != null)
            {
                return true;
            }
            return false;
        }

        public static bool IsMPMemberInProject(IPlatformObject platformObject)
        {
            // This Helper returns an Item only in Activity state Project!
            IDSNavigatorItem mpNaviItemInProject = GetPlatformItemFromActiveProject(platformObject.PoName, (int)DSRootNavigatorItemTypes.PM_GROUP_MEMBER);

            if (mpNaviItemInProject != null)
            {
                return true;
            }
            return false;
        }

        public static bool IsPlatformInProject(IPlatformObject platformObject)
        {
            // This Helper returns an Item only in Activity state Project!
            IDSNavigatorItem naviItem = GetProjectGlobalPlatformItem(platformObject.PoName);

            if (naviItem != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scans every experiment of the active project with one shared probe and collects the
        /// names of those containing the platform, growing the array by one per match. With three
        /// experiments where the first and third match, the result is true with two names in
        /// experiment order. experimentNames is never null: it stays empty when there is no
        /// service, project or match.
        /// </summary>
        public static bool IsPlatformInAnyExperiment(string platformName, out string[] experimentNames)
        {
            bool inUse = false;
            experimentNames = new string[0];

            IDSProjectManager projectManager = ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSProjectManager).GUID) as IDSProjectManager;
            if (projectManager != null)
            {
                IDSProject oProject = projectManager.GetActiveProject();
                if (oProject != null)
                {
                    IDSNavigatorItem item = projectManager.NewItem();
                    item.Type = (int)DSRootNavigatorItemTypes.PLATFORM_TYPE;
                    item.Name = platformName;

                    for (int i = 0; i < oProject.ExperimentCount; i++)
                    {
                        IDSExperiment experiment = oProject.GetExperiment(i);

                        if (experiment.GetItem(item, s_ItemSearchFlags, 0) != null)
                        {
                            Array.Resize(ref experimentNames, experimentNames.Length + 1);
                            experimentNames[experimentNames.Length - 1] = experiment.Name;
                            inUse = true;
                        }
                    }
                }
            }
            return inUse;
        }
        #endregion
    } // end class ProjectExperimentHelper
} // end namespace torneTec.PlatformManagement.FeatureProvider

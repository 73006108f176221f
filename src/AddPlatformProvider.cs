#define TRACE
#undef ASSERT
#undef DEBUG

using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Runtime.InteropServices;
using torneTec.PlatformManagement.Automation;

// torneTec CMNDS interfaces

using torneTec.Common.InterfaceDefinitions.DeviceInterfacesEnums;
using torneTec.Common.FeatureManager;
using torneTec.Common.ComBase;
using torneTec.Common.MessageHandler;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.Common.MessageHandlerInterfaces;

// torneTec RTPlatformManagement interfaces

using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.Automation;

using torneTec.ProjectExperimentInternalLib5;
using torneTec.Common;
using torneTec.Common.Foundation.GUIDataStructures.Misc;
using System.Xml;

namespace torneTec.PlatformManagement.FeatureProvider
{

   /// <summary>
   /// This component (feature provider) handles the "Add Platform" dialog box.
   /// </summary>
   public class AddPlatformProvider : IFeatureProvider, IAddPlatformProvider, IAddPlatformProviderInternal, IXDeskCommand
   {

      /// <summary>
      /// Int32.Parse throws during construction if the resource text is not an integer.
      /// </summary>
      private MessageWrapper m_MessageWrapper = new MessageWrapper(PlatformManagementConstants.s_PlatformManagement,
                                                                    Int32.Parse(Properties.Resources.IDS_SUBMODULENUMBER),
                                                                    PlatformManagementConstants.GetComponentName());

      private int m_subModuleID = Int32.Parse(Properties.Resources.IDS_SUBMODULENUMBER);

      /// <summary>
      /// name of this module 
      /// </summary>
      private string m_ModuleName = "AddPlatformProvider";
      #region Fields
      /// <summary>
      /// Reference to the FeatureManager.
      /// </summary>
      IFeatureManager m_FeatureManager;

      /// <summary>
      /// Reference to the contextmenu configuration.
      /// </summary>
      XmlElement m_Configuration;

      /// <summary>
      /// Reference to the add platform control.
      /// </summary>
      IWindowCreation m_AddPlatformControl;

      /// <summary>
      /// Reference to the AddPlaformPropertyObject.
      /// </summary>
      IAddPlatformPropertyObject m_AddPlatformPropertyObject;

      /// <summary>
      /// Offset of the icon bitmap in the referenced resource.
      /// 
      /// If you provide your own icons offset is 0.
      /// </summary>
      int m_IconOffset = 0;

      /// <summary>
      /// ObjectFactory, used by feature providers to create native objects
      /// </summary>
      IObjectFactory m_ObjFactory;

      /// <summary>
      /// internal variant of this IPlaformObject imp, used by workspace-dll
      /// </summary>
      IAddPlatformPropertyObjectInternal m_AddPlatformPoInternal;

      /// <summary>
      /// Decides if dialogs are suppressed during Project Experiment Update.
      /// </summary>
      bool m_SuppressDialogs = false;

      #endregion

      #region Construction

      /// <summary>
      /// 
      /// </summary>
      public AddPlatformProvider()
      {
      }

      #endregion

      #region Private methods
      /// <summary>
      /// Gets the supported torneTec platforms.
      /// </summary>
      /// <returns></returns>
      private System.Collections.ICollection GetSupportedPlatforms(int purpose)
      {
         // Stays empty when platform object access or its supported-platform table is missing.
         System.Collections.ArrayList availablePlatforms = new System.Collections.ArrayList();

         // get the supported platforms
         IPlatformObjectAccess poAccess = m_FeatureManager.GetPlatformObjectAccess() as IPlatformObjectAccess;
         if (null != poAccess)
         {

            // fill the list
            System.Collections.Generic.Dictionary<torneTec.PlatformManagement.Automation.PlatformType, string[]> supportedPlatforms = (System.Collections.Generic.Dictionary<torneTec.PlatformManagement.Automation.PlatformType, string[]>)poAccess.SupportedPlatforms;
            if (null != supportedPlatforms)
            {
               // Each supported platform type becomes a row of { type as int, description, extra
               // text }. The row uses index 1 of the string array, and index 2 when there is one,
               // or "" when there is not. Arrays shorter than 2 produce no row.
               foreach (PlatformType pt in supportedPlatforms.Keys)
               {
                  string[] platformEntry = null;
                  if (supportedPlatforms.TryGetValue(pt, out platformEntry))
                  {
                     if (platformEntry.Length == 2)
                     {
                        availablePlatforms.Add(new Object[] { (int)pt, platformEntry[1], "" });
                     }
                     else if (platformEntry.Length > 2)
                     {
                        availablePlatforms.Add(new Object[] { (int)pt, platformEntry[1], platformEntry[2] });
                     }
                  }
               }
            }
         }
         return availablePlatforms;
      }

      /// <summary>
      /// Gets the platforms which are configured in the torneTec Control Desk.
      /// </summary>
      /// <returns></returns>
      private System.Collections.ICollection GetAvailablePlatforms(int purpose)
      {
         ArrayList platformsAsArrayList = new ArrayList();

         // This uses the service provider, while GetSupportedPlatforms gets its access object
         // through the feature manager.
         IPlatformObjectAccess poAccess = (IPlatformObjectAccess)ServiceProviderHelper.ServiceProvider.GetService(typeof(IPlatformObjectAccess).GUID);

         if (null != poAccess)
         {
            System.Collections.Generic.Dictionary<string, IPlatformObject> existingPlatformsAtDatabase = poAccess.GetPlatformObjects() as System.Collections.Generic.Dictionary<string, IPlatformObject>;

            if (null != existingPlatformsAtDatabase)
            {
               foreach (string existingPlatformName in existingPlatformsAtDatabase.Keys)
               {
                  bool show = false;

                  object existingPlatformMembership;
                  // The membership value is only compared when it is stored as an int. Other types
                  // leave the platform hidden.
                  if ((existingPlatformsAtDatabase[existingPlatformName] as IPlatformProperties).GetProperty(PlatformProperty.ProjectExperimentMembership, out existingPlatformMembership))
                  {
                     if (existingPlatformMembership.GetType() == typeof(int) && existingPlatformMembership != null)
                     {
                        // Which existing platforms are offered depends on purpose and on the
                        // stored membership value. Purposes 0 and 1 list platforms whose
                        // membership is V3 or V2. Purpose 2 lists only V3. Any other purpose lists
                        // nothing.
                        switch(purpose)
                        {
                           case 0:
                           case 1:
                                if (((int)DeviceMembershipValue.DeviceMembershipV3 == (int)existingPlatformMembership) ||
                                    ((int)DeviceMembershipValue.DeviceMembershipV2 == (int)existingPlatformMembership))
                                 {
                                    show = true;
                                 }
                              break;
                           case 2:
                              if ((int)DeviceMembershipValue.DeviceMembershipV3 == (int)existingPlatformMembership)
                              {
                                 show = true;
                              }
                              break;
                           default:
                              // do nothing
                              break;
                        }
                     }
                  }

                  if (true == show)
                  {
                     IPlatformObject p = null;
                     if (existingPlatformsAtDatabase.TryGetValue(existingPlatformName, out p))
                     {
                        string platformDescription = "";
                        System.Collections.IDictionary supportedPlatforms = poAccess.SupportedPlatforms;
                        // The description is taken from index 1 of the supported-platform entry,
                        // but only when that entry is a string array with at least two elements.
                        // Otherwise it stays "".
                        if( (supportedPlatforms.Contains(p.ProvidedPlatformType)) && 
                            (supportedPlatforms[p.ProvidedPlatformType] is string[]) &&
                            (((string[])supportedPlatforms[p.ProvidedPlatformType]).Length >= 2))
                        {
                           platformDescription = ((string[])supportedPlatforms[p.ProvidedPlatformType])[1];
                        }
                        // Each row is a pair of { platform object, description } for the dialog's
                        // available-platforms list.
                        object[] platformInformation = new object[2] {p, platformDescription};
                        platformsAsArrayList.Add(platformInformation);
                     }
                  }
               }
            }
         }
         return platformsAsArrayList;
      }

      /// <summary>
      /// hexFileExtensions
      /// </summary>
      private string[] hexFileExtensions = { ".hex", ".mot", ".s19" };

      /// <summary>
      /// Gets the hex file bound to the selected platform.
      /// </summary>
      /// <returns></returns>
      private string GetPreSelectedHexFile()
      {
         // Starts as empty rather than null, so callers always get a string back.
         string preSelectedHexFile = "";

         IPlatformProperties aPlatform = null;

         // first try the preselection
         if (null != m_AddPlatformPropertyObject)
         {
            // if the add platform add was called from the ObjectExplorer's context menu the platform name is already stored in property object

            // get selected platform
            aPlatform = PlatformHelper.GetPlatformObject(m_AddPlatformPropertyObject.PlatformName) as IPlatformProperties;
         }
         else
         {
            // if the platform is selected through the add platform dialogs try to get the name of the selected platform
            IAddPlatformModel apmodel = (m_AddPlatformControl as IPlatformManagementControl).Model as IAddPlatformModel;
            if (null != apmodel)
            {
               // get selected platform
               aPlatform = apmodel.SelectedPlatform as IPlatformProperties;
            }
         }

         string preselectFileName = null;
         if (null != aPlatform)
         {
            object val;
            // get its hex file
            aPlatform.GetProperty(PlatformProperty.HexFile, out val);
            if (null != val && val is string && ((string)val).Length > 0)
            {
               string path = val as string;
               // The stored hex file path may be relative, so it is resolved against the process's
               // current directory. Path.Combine returns the second argument unchanged when it is
               // already rooted.
               path = System.IO.Path.Combine(System.Environment.CurrentDirectory, path);
               if (System.IO.File.Exists(path))
               {
                  preselectFileName = path;
               }
            }
         }

         ArrayList hexFiles = new ArrayList();

         // The sibling files are tried in extension order .hex, .mot, .s19, and the first one that
         // exists wins. For "C:\w\app.elf", "C:\w\app.hex" is chosen before "C:\w\app.s19" is
         // looked at.
         for (int i = 0; i < hexFileExtensions.Length; i++)
         {

            if (null != preselectFileName)
            {
               string preselectHexFilePath = System.IO.Path.ChangeExtension(preselectFileName, hexFileExtensions[i]);
               if (System.IO.File.Exists(preselectHexFilePath))
               {
                  preSelectedHexFile = preselectHexFilePath;
                  break;
               }
            }

            string[] hexFileArray = System.IO.Directory.GetFiles(System.Environment.CurrentDirectory, "*" + hexFileExtensions[i], System.IO.SearchOption.TopDirectoryOnly);
            if (null != hexFileArray && hexFileArray.Length > 0)
            {
               hexFiles.AddRange(hexFileArray);
            }
         }

         // Returns an empty string when no platform is found, the platform has no hex file, or no
         // file with a known extension exists next to it.
         return preSelectedHexFile;
      }

      /// <summary>
      /// Gets the open contextmenu platform or the userinterfaces SupportedPlatform selection.
      /// </summary>
      /// <returns></returns>
      private int GetPreselectedPlatform()
      {
         try
         {
            return (m_FeatureManager.GetFeature("AddPlatformPreselection") as IAddPlatformPreselectionProvider).PreSelectedPlatform;
         }
         catch (Exception e)
         {
            Trace.Write(e.ToString());
            if (null != m_MessageWrapper)
            {
               m_MessageWrapper.Submit(new Messages.IDS_EXCEPTION(e.Message));
            }
         }
         // Returns 0 when the preselection feature is missing or throws.
         return 0;
      }

      /// <summary>
      /// Sets the current type of torneTec platform.
      /// </summary>
      /// <param name="addPlatformModel"></param>
      private void SetPreselectedPlatform(IAddPlatformModel addPlatformModel)
      {
         try
         {
            IPlatformObject platform = addPlatformModel.SelectedPlatform;
            if (null != platform)
            {
               (m_FeatureManager.GetFeature("AddPlatformPreselection") as IAddPlatformPreselectionProvider).PreSelectedPlatform = (int)platform.ProvidedPlatformType;
            }
         }
         catch (Exception e)
         {
            Trace.Write(e.ToString());
            if (null != m_MessageWrapper)
            {
               m_MessageWrapper.Submit(new Messages.IDS_EXCEPTION(e.Message));
            }
         }
      }

      /// <summary>
      /// Configures the new platform.
      /// </summary>
      /// <param name="configurePlatform"></param>
      private void ConfigurePlatform(IPlatformObject configurePlatform)
      {

         IConfigurePlatform configProvider = m_FeatureManager.GetFeature("DMContextMenuProvider") as IConfigurePlatform;
         if (null != configProvider)
         {
            configProvider.ConfigurePlatform(configurePlatform);
         }
      }

      /// <summary>
      /// Checks the hex file
      /// </summary>
      /// <param name="hexFile"></param>
      /// <returns>true if file is valid</returns>
      private bool IsHexFileValid(string hexFile)
      {
         bool valid = System.IO.File.Exists(hexFile);

         if (valid)
         {
            // paranoia check
            // a torneTec install path "D:\some;where" might give back an hex file path like "D:\dir;tornetec"
            // that's wrong and leads to an IOException()
            string hexFileName = System.IO.Path.GetFileName(hexFile);
            // Combining the directory and file name back together must give a path of the same
            // length as the input. For "C:\w\app.hex" the directory is "C:\w" and the name is
            // "app.hex", which rebuild to the same 12 characters. A path that a separator or ';'
            // splits differently rebuilds to another length and is rejected here, before any load
            // is tried.
            if (System.IO.Path.Combine(System.IO.Path.GetDirectoryName(hexFile), hexFileName).Length != hexFile.Length)
            {
               valid = false;
            }

            if (valid)
            {
               // The trial load only runs when a platform name is stored in the property object
               // and that platform supports calibration. Otherwise, existence and the path-length
               // check alone decide validity.
               if (null != m_AddPlatformPropertyObject)
               {
                  IPlatformCalibration calibPlatform = PlatformHelper.GetPlatformObject(m_AddPlatformPropertyObject.PlatformName) as IPlatformCalibration;
                  if (null != calibPlatform)
                  {
                     // The message context is disposed when the using block ends, after the trial
                     // load and before the result is returned.
                     using (MessageWrapperContext context = m_MessageWrapper.CreateLazyContext(new Messages.ErrorCheckHexFile(hexFile)))
                     {
                        bool success = true;
                        int idx = -1;
                        // A trial load into a temporary memory image slot. The file counts as
                        // valid only if adding the slot, loading the file and removing the slot
                        // again all succeed, because each result is and-ed into success. If the
                        // add returns no index (-1), the load and remove are skipped and success
                        // reflects the add alone.
                        success &= calibPlatform.AddMemoryImage((int)CalibrationProcessorTypes.Application, -1, out idx);
                        if (idx != -1)
                        {
                           success &= calibPlatform.LoadMemoryImage(idx, hexFile, HexFileFormats.DontCare);
                           success &= calibPlatform.RemoveMemoryImage(idx);
                        }
                        valid = success;
                     }
                  }
               }
            }
         }
         return valid;
      }

      /// <summary>
      /// Creates global project and local experiment tree item.
      /// </summary>
      /// <param name="platformObject"></param>
      /// <param name="makeGlobal"></param>
      private void CreateProjectExperimentNodeForPlatformObject(IPlatformObject platformObject, bool makeGlobal)
      {
         try
         {
            if (null != platformObject)
            {
               IDSProjectManager4 pm = ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSProjectManager).GUID) as IDSProjectManager4;
               if (null != pm)
               {
                  IDSNavigatorItem4 experimentItem = ProjectExperimentHelper.CreateNavigatorItemForPlatformObject(platformObject, GetIconOffset(), GetStateIconOffset());
                  IDSProject project = pm.GetActiveProject();

                  // prepare to send out event
                  bool addedToProject = false;
                  bool addedToExperiment = false;

                  // Without an active project, nothing is added, no membership is written and no
                  // events fire.
                  if (null != project)
                  {
                     IDSNavigatorItem4 projectItem = null;

                     // The existing project item is looked up first, so an existing project item
                     // is still linked from the experiment item even when makeGlobal is false.
                     if (ProjectExperimentHelper.IsPlatformInProject(platformObject))
                     {
                        // get experiment item
                        projectItem = ProjectExperimentHelper.GetProjectGlobalPlatformItem(platformObject.PoName);
                     }

                     // When made global, the platform gets a project item with the global flag set
                     // and a "Device::" target appended to any existing targets. An item that is
                     // already in the project is reused instead of duplicated.
                     if (true == makeGlobal)
                     {
                        // create a new item for the active project
                        if (null == projectItem)
                        {
                           projectItem = pm.NewItem() as IDSNavigatorItem4;
                        }

                        if (null != projectItem)
                        {
                           projectItem.ComponentName = "PlatformManagement";
                           projectItem.Name = platformObject.PoName;
                           projectItem.DisplayName = experimentItem.DisplayName;
                           projectItem.UserDataUnknown = platformObject.PoInternalInterfaces;
                           projectItem.Type = (int)IDSTreeviewImageIndex.Device; // 6 = tiDevice
                           projectItem.Flags = projectItem.Flags | (int)IDSNavigatorItemFlag.NI_GLOBAL;
                           projectItem.UserDataLong = (int)platformObject.ProvidedPlatformType;
                           projectItem.Targets = projectItem.Targets + "Device::" + platformObject.PoName;
                           projectItem.Icon = experimentItem.Icon;
                           projectItem.StateImage = experimentItem.StateImage;

                           IDSNavigatorItem root = project.GetRootItem("PlatformManagement", "");

                           project.AddItem(projectItem, root);
                           addedToProject = true;
                        }
                     }

                     // get experiment 
                     IDSExperiment currentExperiment = project.GetActiveExperiment();

                     // insert the new item into experiment tree
                     if (null != currentExperiment)
                     {

                        // store the tree ID of the project item to the experiment item if available
                        if (null != projectItem)
                        {
                           experimentItem.LinkedItem = projectItem;
                           experimentItem.ExtendedFlags = (int)IDSNavigatorItemLinkFlag.LI_GLOBAL;
                        }
                        
                        IDSNavigatorItem root = currentExperiment.GetRootItem("PlatformManagement", "");

                        currentExperiment.AddItem(experimentItem, root);
                        addedToExperiment = true;
                     }

                     // update the torneTec::PlatformProperty::ProjectExperimentMembership property

                     UpdatePlatformProjectExperimentMembershipProperty(platformObject, (null != projectItem), addedToExperiment);

                     // Events are raised only after both trees and the membership property have
                     // been updated, so handlers observe the final state.
                     RaisePlatformAddedEvents(platformObject, addedToProject, addedToExperiment, PlatformObjectEventArgs.EventReason.UserAdd, null);
                  }
               }
            }
         }
         catch (NullReferenceException ex)
         {
            if (null != m_MessageWrapper)
            {
               m_MessageWrapper.Submit(new Messages.IDS_EXCEPTION(ex.Message));
            }
         }
      }

      /// <summary>
      /// Raises platform added events.
      /// </summary>
      /// <param name="platform"></param>
      /// <param name="addedToProject"></param>
      /// <param name="addedToExperiment"></param>
      private void RaisePlatformAddedEvents(IPlatformObject platform, bool addedToProject, bool addedToExperiment, PlatformObjectEventArgs.EventReason reason, object tag)
      {

         // The project and experiment events are raised independently, so a platform added to both
         // trees fires both events, project first.
         if ((true == addedToProject) && (null != PlatformAddedToProject))
         {
            PlatformObjectEventArgs eventArgs = new PlatformObjectEventArgs(platform.ProvidedPlatformType, platform);
            eventArgs.Reason = reason;
            eventArgs.Tag = tag;
            // Each subscriber is called in turn with the same argument object, so a handler that
            // changes Reason or Tag affects the handlers after it.
            foreach (AddPlatformEventHandler aph in PlatformAddedToProject.GetInvocationList())
            {
               aph(eventArgs);
            }
         }

         if ((true == addedToExperiment) && (null != PlatformAddedToExperiment))
         {
            PlatformObjectEventArgs eventArgs = new PlatformObjectEventArgs(platform.ProvidedPlatformType, platform);
            eventArgs.Reason = reason;
            eventArgs.Tag = tag;
            foreach (AddPlatformEventHandler aph in PlatformAddedToExperiment.GetInvocationList())
            {
               aph(eventArgs);
            }
         }

      }

      private void RaisePlatformRemovedEvents(bool removedFromProject, bool removedFromExperiment)
      {
         // not implemented.
      }

      /// <summary>
      /// Updates the torneTec::PlatformProperty::ProjectExperimentMembership property.
      /// </summary>
      /// <param name="projectMember"></param>
      /// <param name="experimentMember"></param>
      private void UpdatePlatformProjectExperimentMembershipProperty(IPlatformObject platformObject, bool projectMember, bool experimentMember)
      {
         // Convenience overload that passes false for the group flag.
         UpdatePlatformProjectExperimentMembershipProperty(platformObject, projectMember, experimentMember, false);
      }
      
      /// <summary>
      /// Updates the torneTec::PlatformProperty::ProjectExperimentMembership property.
      /// </summary>
      /// <param name="platformObject"></param>
      /// <param name="projectMember"></param>
      /// <param name="experimentMember"></param>
      private void UpdatePlatformProjectExperimentMembershipProperty(IPlatformObject platformObject, bool projectMember, bool experimentMember, bool groupMember)
      {

         IPlatformProperties prop = platformObject as IPlatformProperties;

         if (null != prop)
         {
            object currentMembership;
            // The current value is read but does not influence the new value, which is derived
            // from the two flags alone.
            prop.GetProperty(PlatformProperty.ProjectExperimentMembership, out currentMembership);

            // Membership encoding: in experiment and project gives V2, in experiment only gives
            // V1, in project only gives V3, and in neither gives V0. Filters and handlers
            // elsewhere in this class read these same values.
            DeviceMembershipValue devMemberShip = DeviceMembershipValue.DeviceMembershipV0;

            if (true == experimentMember)
            {

               if (true == projectMember)
               {
                  devMemberShip = DeviceMembershipValue.DeviceMembershipV2;
               }
               else
               {
                  devMemberShip = DeviceMembershipValue.DeviceMembershipV1;
               }

            }
            else
            {
               if (true == projectMember)
               {
                  devMemberShip = DeviceMembershipValue.DeviceMembershipV3;
               }
               else
               {
                  devMemberShip = DeviceMembershipValue.DeviceMembershipV0;
               }
            }
            prop.SetProperty(PlatformProperty.ProjectExperimentMembership, devMemberShip);

            // if the current platform is a group then the children have to set their property also
            if (platformObject is IPlatformGroup)
            {
               foreach (IPlatformObject po in (platformObject as IPlatformGroup).GetChildren())
               {
                  IPlatformProperties childProp = po as IPlatformProperties;
                  if (null != childProp)
                  {
                     childProp.SetProperty(PlatformProperty.ProjectExperimentMembership, devMemberShip);
                  }
               }
            }
         }


      }

      /// <summary>
      /// Gets the offset of the navigator icons.
      /// </summary>
      /// <returns></returns>
      private int GetIconOffset()
      {
         int iconOffset = 0;
         IPlatformIconProvider piconProvider = m_FeatureManager.GetFeature("PlatformIcons") as IPlatformIconProvider;
         if (null != piconProvider)
         {
            iconOffset = piconProvider.IconOffset;
         }
         return iconOffset;
      }

      /// <summary>
      /// Gets the offset of the navigator state icons.
      /// </summary>
      /// <returns></returns>
      private int GetStateIconOffset()
      {
         int stateIconOffset = 0;
         IPlatformIconProvider piconProvider = m_FeatureManager.GetFeature("PlatformIcons") as IPlatformIconProvider;
         if (null != piconProvider)
         {
            stateIconOffset = piconProvider.StateIconOffset;
         }
         return stateIconOffset;
      }
      #endregion

      #region IFeatureProvider Members

      /// <summary>
      /// Provider initialization. Use this variant if you want to configure the provider at runtime.
      /// </summary>
      /// <param name="featureManager">The FeatureManager.</param>
      /// <param name="configuration">The configuration definition. </param>
      /// <returns>true - if successful, false - otherwise.</returns>
      public bool Create(object featureManager, object configuration)
      {

         // store configuration
         m_Configuration = (XmlElement)configuration;

         // saving a reference to the FeatureManager
         m_FeatureManager = (IFeatureManager)featureManager;

         m_ObjFactory = m_FeatureManager as IObjectFactory;

         IComponentStateEvents csEvents = m_FeatureManager as IComponentStateEvents;
         if (null != csEvents)
         {
            // register for OnConnectToOtherComponents event handling
            csEvents.OnConnectToOtherComponents += new System.EventHandler<ComponentStateEventArgs>(poStates_OnConnectToOtherComponents);
            // register for OnRemoveComponentConnections event handling
            csEvents.OnRemoveComponentConnections += new System.EventHandler<ComponentStateEventArgs>(poStates_OnRemoveComponentConnections);
         }

         // Always reports success. The other components are wired up later, in
         // OnConnectToOtherComponents.
         return true;
      }

      /// <summary>
      /// Gets the feature object on that this provider operates.
      /// </summary>
      public object Feature
      {
         get
         {
            // return reference to this provider
            return this;
         }
      }

      /// <summary>
      /// Checks if the configuration of this FeatureProvider is okay. Especially used in c/vdev.
      /// </summary>
      /// <returns></returns>
      public long VerifyConfiguration() 
      { 
         return 0; 
      }

      internal void poStates_OnConnectToOtherComponents(object sender, ComponentStateEventArgs e)
      {
         try
         {
            if (null != m_FeatureManager)
            {
               IPlaformManagementEvents pmEvents = m_FeatureManager as IPlaformManagementEvents;
               if (null != pmEvents)
               {
                  pmEvents.OnNewPlatformObject += new EventHandler<PlatformObjectEventArgs>(pmEvents_OnNewPlatformObject);
                  pmEvents.OnRemovePlatformObject += new EventHandler<PlatformObjectEventArgs>(pmEvents_OnRemovePlatformObject);
               }
            }

            // register for FPCPE events to add PE wizard pages
            IProjectExperimentSupportEvents peEvents = m_FeatureManager.GetFeature(PlatformManagementConstants.s_FeatureProviderProjectExperimentSupport) as IProjectExperimentSupportEvents;
            if (null != peEvents)
            {
               peEvents.OnProvideWizardPages += new OnProvideWizardPagesHandler(peEvents_OnProvideWizardPages);
               peEvents.OnCommand += new OnCommandEventHandler(peEventsProvider_OnCommand);
               peEvents.OnRemoveItem += new OnRemoveItemHandler(peEventsProvider_OnRemoveItem);
               peEvents.OnExperimentUpdating += new OnProjectExperimentUpdateHandler(peEventsProvider_OnExperimentUpdating);
               peEvents.OnExperimentUpdated += new OnProjectExperimentUpdateHandler(peEventsProvider_OnExperimentUpdated);
               peEvents.OnProjectUpdating += new OnProjectExperimentUpdateHandler(peEventsProvider_OnProjectUpdating);
               peEvents.OnProjectUpdated += new OnProjectExperimentUpdateHandler(peEventsProvider_OnProjectUpdated);
            }


            // register for GlobalStateManager event GlobalNotification
            IGlobalStateProvider gsProvider = m_FeatureManager.GetFeature(PlatformManagementConstants.s_FeatureProviderGlobaleStateManager) as IGlobalStateProvider;
            if (null != gsProvider)
            {
               gsProvider.GlobalNotification += new GlobalStateEventHandler(globalStateEvents_GlobalNotification);
            }

            // create the IAddPlatformPropertyObject object through factory
            m_AddPlatformPropertyObject = m_ObjFactory.CreateFromQualifiedName<IAddPlatformPropertyObject>(ObjectFactoryTypeNames.AddPlatformPropertyObject);

            if (null != m_AddPlatformPropertyObject)
            {
               // create the userinterface of the AddPlatformDlg through factory
               m_AddPlatformControl = m_ObjFactory.CreateFromQualifiedName<IWindowCreation>(ObjectFactoryTypeNames.AddPlatformControl);

               if (null != m_AddPlatformControl)
               {
                  IDSFeatureManager cmndsFeatureManager = ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSFeatureManager).GUID) as IDSFeatureManager;
                  if (null != cmndsFeatureManager)
                  {
                     string tvStyle = cmndsFeatureManager.GetFeatureValue("PlatformManagement.TreeListViewStyle") as string;
                     if (tvStyle != null)
                     {
                        (m_AddPlatformControl as IPlatformManagementControl).SetStyle(tvStyle);
                     }
                  }
                  // set functor for a ditital groth of platform objects
                  ((m_AddPlatformControl as IPlatformManagementControl).Model as IAddPlatformModel).AvailablePlatformsFunctor = new PlatformObjectGetter(GetAvailablePlatforms);
                  ((m_AddPlatformControl as IPlatformManagementControl).Model as IAddPlatformModel).SupportedPlatformsFunctor = new PlatformObjectGetter(GetSupportedPlatforms);
                  ((m_AddPlatformControl as IPlatformManagementControl).Model as IAddPlatformModel).PreSelectedPlatformFunctor = new PreSelectedPlatformGetter(GetPreselectedPlatform);
                  ((m_AddPlatformControl as IPlatformManagementControl).Controller as IAddPlatformController).PlatformConfigurationFunctor = new PlatformConfigurationGetter(ConfigurePlatform);

                  // give interface of userinterface to the propertyobject
                  m_AddPlatformPropertyObject.UserControl = m_AddPlatformControl as IWindowEvents;
               }
            }

            // register dialog box for the menu entry
            ICommandManager commManager = m_FeatureManager.Coordinator.CommandManager as ICommandManager;
            if (null != commManager)
            {
               // Registers this object for the platform menu command. OnCommand and
               // OnUpdateCommandUi handle it.
               commManager.Register(CommandId.PlatformMenuAdd, this);
            }
         }
         catch (Exception ex)
         {
            if (null != m_MessageWrapper)
            {
               m_MessageWrapper.Submit(new Messages.IDS_EXCEPTION(ex.Message));
            }
         }
      }

      internal void poStates_OnRemoveComponentConnections(object sender, ComponentStateEventArgs e)
      {
         try
         {

            IPlaformManagementEvents pmEvents = m_FeatureManager as IPlaformManagementEvents;

            if (null != pmEvents)
            {
               pmEvents.OnNewPlatformObject -= new EventHandler<PlatformObjectEventArgs>(pmEvents_OnNewPlatformObject);
               pmEvents.OnRemovePlatformObject -= new EventHandler<PlatformObjectEventArgs>(pmEvents_OnRemovePlatformObject);
            }

            // unregister from GlobalStateManager event GlobalNotification
            IGlobalStateProvider gsProvider = m_FeatureManager.GetFeature(PlatformManagementConstants.s_FeatureProviderGlobaleStateManager) as IGlobalStateProvider;
            if (null != gsProvider)
            {
               gsProvider.GlobalNotification -= new GlobalStateEventHandler(globalStateEvents_GlobalNotification);
            }

            IProjectExperimentSupportEvents peEvents = m_FeatureManager.GetFeature(PlatformManagementConstants.s_FeatureProviderProjectExperimentSupport) as IProjectExperimentSupportEvents;
            peEvents.OnProvideWizardPages -= new OnProvideWizardPagesHandler(peEvents_OnProvideWizardPages);
            peEvents.OnCommand -= new OnCommandEventHandler(peEventsProvider_OnCommand);
            peEvents.OnRemoveItem -= new OnRemoveItemHandler(peEventsProvider_OnRemoveItem);
            peEvents.OnExperimentUpdating -= new OnProjectExperimentUpdateHandler(peEventsProvider_OnExperimentUpdating);
            peEvents.OnExperimentUpdated -= new OnProjectExperimentUpdateHandler(peEventsProvider_OnExperimentUpdated);
            peEvents.OnProjectUpdating -= new OnProjectExperimentUpdateHandler(peEventsProvider_OnProjectUpdating);
            peEvents.OnProjectUpdated -= new OnProjectExperimentUpdateHandler(peEventsProvider_OnProjectUpdated);

            // unregisters dialog box for the menu entry
            ICommandManager commManager = m_FeatureManager.Coordinator.CommandManager as ICommandManager;
            if (null != commManager)
            {
               commManager.Unregister(CommandId.PlatformMenuAdd, this);
            }

         }
         catch (Exception ex )
         {
            if (null != m_MessageWrapper)
            {
               m_MessageWrapper.Submit(new Messages.IDS_EXCEPTION(ex.Message));
            }
         }
      }

      /// <summary>
      /// Checks which allows to find out if PE changed or switched to local context.
      /// </summary>
      /// <param name="e"></param>
      private void peEventsProvider_OnProjectUpdating(ProjectExperimentUpdateArgs e)
      {
         // While a project switch is running, removal prompts are suppressed. CanRemovePlatform
         // then returns true without asking.
         if (e.Reason.Equals(UpdateReason.Switch))
         {
            m_SuppressDialogs = true;
         }
      }

      private void peEventsProvider_OnProjectUpdated(ProjectExperimentUpdateArgs e)
      {
         if (e.Reason.Equals(UpdateReason.Switch))
         {
            m_SuppressDialogs = false;
            (m_FeatureManager.GetPlatformObjectAccess() as IPlatformObjectAccess).ClearHiddenPlatformObjects();
         }
      }

      private void peEventsProvider_OnExperimentUpdating(ProjectExperimentUpdateArgs e)
      {
         if (e.Reason.Equals(UpdateReason.Switch))
         {
            m_SuppressDialogs = true;

            // On an experiment switch, platforms that belong only to the experiment (V1) are
            // hidden, so they do not show up as available while the switch runs.
            IPlatformObject[] platforms = ProjectExperimentHelper.GetAllPlatformObjectsFromExperiment(m_FeatureManager, e.CurrentProjectOrExperiment as IDSExperiment).ToArray();

            foreach (IPlatformProperties platform in platforms)
            {
               object membership;
               platform.GetProperty(PlatformProperty.ProjectExperimentMembership, out membership);
               // This cast assumes the membership property holds a DeviceMembershipValue or a
               // compatible boxed value.
               if ((DeviceMembershipValue)membership == DeviceMembershipValue.DeviceMembershipV1)
               {
                  (m_FeatureManager.GetPlatformObjectAccess() as IPlatformObjectAccess).AddHiddenPlatformObject((platform as IPlatformObject).PoName);
               }
            }
         }
      }

      private void peEventsProvider_OnExperimentUpdated(ProjectExperimentUpdateArgs e)
      {
         // Ends dialog suppression for the experiment switch. Suppression during a project switch
         // is ended separately in OnProjectUpdated.
         if (e.Reason.Equals(UpdateReason.Switch))
         {
            m_SuppressDialogs = false;
         }
      }

      /// <summary>
      /// Handles the GlobalStateManager.OnGlobalNotification event.
      /// Especially GS_GLOB_ACTION::GN_VALIDATE_STATE.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void globalStateEvents_GlobalNotification(object sender, ref GlobalStateEventArgs e)
      {
         /// Params are here expected as object[3]:
         ///       Params[0].Equals((int)GlobalState.gsHardware)
         ///   &&  Params[1].Equals((int)PlatformProperty.GlobalState)
         ///   && (StateInfo == (int)PlatformPropertiesSupplement.Validation)

         if ((3 == ((object[])e.Params).Length) &&
             (((object[])e.Params)[0].Equals((int)GlobalState.gsHardware)) &&
             (((object[])e.Params)[1].Equals((int)PlatformProperty.GlobalState)) &&
             (e.StateInfo == (int)PlatformPropertiesSupplement.Validation))
         {
            string checkDevice = ((object[])e.Params)[2] as string;

            IPlatformObject platform = PlatformHelper.GetPlatformObject(checkDevice);
            if (null != platform)
            {
               // Platform still exists.
               bool projectMember = ProjectExperimentHelper.IsPlatformInProject(platform);
               bool experimentMember = ProjectExperimentHelper.IsPlatformInExperiment(platform);

               // A platform found in both the project and the experiment is marked project-only
               // (V3), along with its group children, and the GUI is asked to mark its entry.
               if (projectMember && experimentMember)
               {
                  // make local platform global
                  IPlatformProperties prop = platform as IPlatformProperties;
                  prop.SetProperty(PlatformProperty.ProjectExperimentMembership, DeviceMembershipValue.DeviceMembershipV3);

                  // if the current platform is a group then the children have to set their property also
                  if (prop is IPlatformGroup)
                  {
                     foreach (IPlatformObject po in (prop as IPlatformGroup).GetChildren())
                     {
                        IPlatformProperties childProp = po as IPlatformProperties;
                        if (null != childProp)
                        {
                           childProp.SetProperty(PlatformProperty.ProjectExperimentMembership, DeviceMembershipValue.DeviceMembershipV3);
                        }
                     }
                  }

                  e.Result = TransitionResult.OK;
                  m_FeatureManager.UpdateGUI(FeatureManagerUpdate.Mark, new UpdatePlatformEventArgs(platform.PoDisplayName, "Device"));
               }
               else
               {
                  // Otherwise the platform is removed only if it has become obsolete. The
                  // notification result reports whether that removal happened.
                  bool removed = PlatformHelper.RemovePlatformIfObsolete(checkDevice, m_FeatureManager, experimentClosing: false, projectClosing: false);
                  e.Result = (true == removed) ? TransitionResult.OK : TransitionResult.Failed;
               }
            }
            else
            {
               // A platform that no longer exists is treated as validated.
               e.Result = TransitionResult.OK;
            }
         }
      }


      /// <summary>
      /// Handles the OnProvideWizardPages event.
      /// </summary>
      /// <param name="e"></param>
      internal void peEvents_OnProvideWizardPages(ref ProvideWizardPagesEventArgs e)
      {
         // Purposes 0 and 1 always attach the add-platform page and the hex file page, even when
         // the add-platform page ends up being skipped.
         if (0 == e.Purpose || 1 == e.Purpose)
         {
            // Create and add wizard page for new platform
            if ((null != m_AddPlatformControl) && (null != m_AddPlatformPropertyObject))
            {
               // Shows the property page on the add-platform page. Purpose 3 turns this off.
               m_AddPlatformPropertyObject.ShowPropertyPage = true;

               ((m_AddPlatformControl as IPlatformManagementControl).Model as IAddPlatformModel).Purpose = e.Purpose;
               (m_AddPlatformControl as IPlatformManagementControlEvents).ControlInitialize += new ControlInitializeEvent(AddPlatformProvider_ControlInitialize);
               (m_AddPlatformControl as IPlatformManagementControlEvents).ControlApply += new ControlApplyEvent(AddPlatformProvider_ControlApply);
               (m_AddPlatformControl as IPlatformManagementControlEvents).ControlCancel += new ControlCancelEvent(AddPlatformProvider_ControlCancel);
               (m_AddPlatformControl as IPlatformManagementControlEvents).ControlCleanUp += new ControlCleanUpEvent(AddPlatformProvider_ControlCleanUp);

               // The page created here shows m_AddPlatformPropertyObject. The hex file page below
               // shows its own property object.
               PageInfo pageAdd = new PageInfo(m_AddPlatformPropertyObject, 600);
               e.AddWizardPage(pageAdd);

            }

            // add wizard page for select hex file selection, this one is attached always, even if it obsolete because add platform is skipped
            IPlatformManagementControl selectHexFilePage = m_ObjFactory.CreateFromQualifiedName<IPlatformManagementControl>(ObjectFactoryTypeNames.SelectHexFileControl);
            ISelectHexFilePropertyObject selectHexFilePropertyObject = m_ObjFactory.CreateFromQualifiedName<ISelectHexFilePropertyObject>(ObjectFactoryTypeNames.SelectHexFilePropertyObject);
            if (null != selectHexFilePropertyObject)
            {
               selectHexFilePropertyObject.UserControl = selectHexFilePage as IWindowEvents;

               // set the functors to select the hex file and validate it
               (selectHexFilePage.Model as ISelectHexFileModel).PreSelectedHexFileFunctor = new PreSelectedHexFileGetter(GetPreSelectedHexFile);
               (selectHexFilePage.Controller as ISelectHexFileController).HexFileValidationFunctor = new HexFileValidationSetter(IsHexFileValid);

               (selectHexFilePage as IPlatformManagementControlEvents).ControlApply += new ControlApplyEvent(AddPlatformProvider_ControlApply);
               (selectHexFilePage as IPlatformManagementControlEvents).ControlCancel += new ControlCancelEvent(AddPlatformProvider_ControlCancel);
               (selectHexFilePage as IPlatformManagementControlEvents).ControlCleanUp += new ControlCleanUpEvent(AddPlatformProvider_ControlCleanUp);

               PageInfo pageSelectHexFile = new PageInfo(selectHexFilePropertyObject, 200);
               e.AddWizardPage(pageSelectHexFile);
            }
         }
         else if (2 == e.Purpose)
         {
            // Create and add wizard page for new platform
            if ((null != m_AddPlatformControl) && (null != m_AddPlatformPropertyObject))
            {
               m_AddPlatformPropertyObject.ShowPropertyPage = true;

               ((m_AddPlatformControl as IPlatformManagementControl).Model as IAddPlatformModel).Purpose = e.Purpose;
               (m_AddPlatformControl as IPlatformManagementControlEvents).ControlInitialize += new ControlInitializeEvent(AddPlatformProvider_ControlInitialize);
               (m_AddPlatformControl as IPlatformManagementControlEvents).ControlApply += new ControlApplyEvent(AddPlatformProvider_ControlApply);
               (m_AddPlatformControl as IPlatformManagementControlEvents).ControlCancel += new ControlCancelEvent(AddPlatformProvider_ControlCancel);
               (m_AddPlatformControl as IPlatformManagementControlEvents).ControlCleanUp += new ControlCleanUpEvent(AddPlatformProvider_ControlCleanUp);

               PageInfo pageAdd = new PageInfo(m_AddPlatformPropertyObject, 600);
               e.AddWizardPage(pageAdd);
            }

            // add wizard page for select hex file selection if a project is active
            if (null != ProjectExperimentHelper.GetActiveProject())
            {
               IPlatformManagementControl selectHexFilePage = m_ObjFactory.CreateFromQualifiedName<IPlatformManagementControl>(ObjectFactoryTypeNames.SelectHexFileControl);
               ISelectHexFilePropertyObject selectHexFilePropertyObject = m_ObjFactory.CreateFromQualifiedName<ISelectHexFilePropertyObject>(ObjectFactoryTypeNames.SelectHexFilePropertyObject);
               if (null != selectHexFilePropertyObject)
               {
                  selectHexFilePropertyObject.UserControl = selectHexFilePage as IWindowEvents;

                  // set the functors to select the hex file and validate it
                  (selectHexFilePage.Model as ISelectHexFileModel).PreSelectedHexFileFunctor = new PreSelectedHexFileGetter(GetPreSelectedHexFile);
                  (selectHexFilePage.Controller as ISelectHexFileController).HexFileValidationFunctor = new HexFileValidationSetter(IsHexFileValid);

                  (selectHexFilePage as IPlatformManagementControlEvents).ControlApply += new ControlApplyEvent(AddPlatformProvider_ControlApply);
                  (selectHexFilePage as IPlatformManagementControlEvents).ControlCancel += new ControlCancelEvent(AddPlatformProvider_ControlCancel);
                  (selectHexFilePage as IPlatformManagementControlEvents).ControlCleanUp += new ControlCleanUpEvent(AddPlatformProvider_ControlCleanUp);

                  PageInfo pageSelectHexFile = new PageInfo(selectHexFilePropertyObject, 200);
                  e.AddWizardPage(pageSelectHexFile);
               }
            }
         }
         else if (3 == e.Purpose)
         {

            // Purpose 3 does nothing without an active project.
            if (null != ProjectExperimentHelper.GetActiveProject())
            {

               // add wizard page for add platform selection, because the user can change the platform type to device then
               // he has to define a hex file
               if ((null != m_AddPlatformControl) && (null != m_AddPlatformPropertyObject))
               {
                  m_AddPlatformPropertyObject.ShowPropertyPage = false;

                  ((m_AddPlatformControl as IPlatformManagementControl).Model as IAddPlatformModel).Purpose = e.Purpose;

                  PageInfo pageAdd = new PageInfo(m_AddPlatformPropertyObject, 600);
                  e.AddWizardPage(pageAdd);

               }

               // add wizard page for select hex file selection, this one is attched if the platform type is device, because then there has to be
               // a hex file
               IPlatformObjectAccess poAccess = m_FeatureManager.GetPlatformObjectAccess() as IPlatformObjectAccess;
               if ((null != poAccess) && (null != m_AddPlatformPropertyObject))
               {
                  string platformName = m_AddPlatformPropertyObject.PlatformName;
                  IPlatformProperties platformProperties = poAccess.GetPlatformObject(platformName) as IPlatformProperties;

                  if (null != platformProperties)
                  {
                     // if the platform is not simulated then a hefile is needed
                     object isSimulated;
                     platformProperties.GetProperty(PlatformProperty.IsSimulated, out isSimulated);
                     // The hex file page is attached only when IsSimulated is stored as a bool and
                     // is false. A missing or non-bool value adds no page.
                     if ((isSimulated is bool) && (false == (bool)isSimulated))
                     {
                        IPlatformManagementControl selectHexFilePage = m_ObjFactory.CreateFromQualifiedName<IPlatformManagementControl>(ObjectFactoryTypeNames.SelectHexFileControl);
                        ISelectHexFilePropertyObject selectHexFilePropertyObject = m_ObjFactory.CreateFromQualifiedName<ISelectHexFilePropertyObject>(ObjectFactoryTypeNames.SelectHexFilePropertyObject);
                        if (null != selectHexFilePropertyObject)
                        {
                           selectHexFilePropertyObject.UserControl = selectHexFilePage as IWindowEvents;

                           // set the functors to select the hex file and validate it
                           (selectHexFilePage.Model as ISelectHexFileModel).PreSelectedHexFileFunctor = new PreSelectedHexFileGetter(GetPreSelectedHexFile);
                           (selectHexFilePage.Controller as ISelectHexFileController).HexFileValidationFunctor = new HexFileValidationSetter(IsHexFileValid);

                           (selectHexFilePage as IPlatformManagementControlEvents).ControlApply += new ControlApplyEvent(AddPlatformProvider_ControlApply);
                           (selectHexFilePage as IPlatformManagementControlEvents).ControlCancel += new ControlCancelEvent(AddPlatformProvider_ControlCancel);
                           (selectHexFilePage as IPlatformManagementControlEvents).ControlCleanUp += new ControlCleanUpEvent(AddPlatformProvider_ControlCleanUp);

                           PageInfo pageSelectHexFile = new PageInfo(selectHexFilePropertyObject, 200);
                           e.AddWizardPage(pageSelectHexFile);
                        }
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// Shows the add platform wizard.
      /// </summary>
      void ShowAddPlatformWizard()
      {
         try
         {


            // The wizard is only shown if the factory returns a wrapper and Create succeeds on the
            // application window. When the component services are unavailable, the parent handle
            // stays IntPtr.Zero.
            DSCPropSheetWizardWrapper propSheetWrapper = m_ObjFactory.CreateFromQualifiedName<DSCPropSheetWizardWrapper>(ObjectFactoryTypeNames.PropSheetWizardWrapper);
            if (null != propSheetWrapper)
            {
               // get services
               IntPtr parentHandle = IntPtr.Zero;
               IntPtr hProfileSerializer = IntPtr.Zero;
               IntPtr pWinApp = IntPtr.Zero;

               IComponentServices cmpServices = ServiceProviderHelper.ServiceProvider.GetService(typeof(IComponentServices).GUID) as IComponentServices;
               if (null != cmpServices)
               {
                  parentHandle = cmpServices.ApplicationWindow;
                  hProfileSerializer = cmpServices.ProfileSerializer;
                  pWinApp = cmpServices.CWinApp;
               }

               // create the wizard sheet
               if (true == propSheetWrapper.Create(parentHandle))
               {
                  propSheetWrapper.SetWizardMode(PropSheetWizardWrapper.DSCPropSheetWizard_Mode.DSWIZARD_MODE_WIZARDMODELESS_PE);
                  propSheetWrapper.SetResizeToPage(true);

                  // The pages are queried with purpose 2, so the wizard built here follows the
                  // purpose-2 branch of OnProvideWizardPages.
                  System.Collections.Generic.Dictionary<int, object> propertyObjects = (System.Collections.Generic.Dictionary<int, Object>)ProjectExperimentHelper.QueryWizardPages(2);
                  propSheetWrapper.SetPropertyObjects(propertyObjects);

                  propSheetWrapper.SetSerializeHelper(hProfileSerializer);
                  propSheetWrapper.EnableHelp(pWinApp);

                  // Measurement/Performance Timers lead to black screens during modal wizard, so switch time measurement off while wizard is boxed in, then switch back on again.
                  DSPerformanceTimer.PauseAllTimers();
                  try
                  {
                     // The returned button is not inspected. The outcome reaches this class
                     // through the control Apply and Cleanup events.
                     propSheetWrapper.DoModal();
                  }
                  catch (System.Runtime.InteropServices.SEHException exception)
                  {
                      System.Diagnostics.Trace.WriteLine( exception.ToString() );
                  }
                  finally
                  {
                     DSPerformanceTimer.ResumeAllTimers();
                     propSheetWrapper.Dispose();
                  }
               }
               else
               {
                  propSheetWrapper.Dispose();
               }
            }

         }
         catch (Exception ex)
         {
            if (null != m_MessageWrapper)
            {
               m_MessageWrapper.Submit(new Messages.IDS_EXCEPTION(ex.Message));
            }
         }
      }

      /// <summary>
      /// Handles OnCommand event.
      /// </summary>
      /// <param name="e"></param>
      private void peEventsProvider_OnCommand(ref CommandEventArgs e)
      {
         if (e.CommandID == (int)PlatformManagementConstants.Equipment.PlatformAdd)
         {
            ShowAddPlatformWizard();
            e.CommandHandled = true;
         }
      }

      /// <summary>
      /// Queries the global state.
      /// </summary>
      /// <returns></returns>
      private bool IsSelectedPlatformOnline()
      {
         // Defaults to online when no global state provider exists. Removal is then refused.
         bool isOnline = true;
         IGlobalStateProvider gsProvider = m_FeatureManager.GetFeature(PlatformManagementConstants.s_FeatureProviderGlobaleStateManager) as IGlobalStateProvider;
         if (null != gsProvider)
         {
            int state;
            gsProvider.GetGlobalState(GlobalState.gsPersonality, out state);
            // Only instrumentation mode counts as online.
            isOnline = state == (int)AppMode.InstrumenationMode;
         }
         return isOnline;
      }

      /// <summary>
      /// Determines whether a platform changes its membership value from local to global from the Object Explorer.
      /// </summary>
      /// <param name="platformName"></param>
      /// <returns></returns>
      private bool CanRemovePlatform(string platformName)
      {
         // During a project or experiment switch, removal of a local item is allowed without
         // prompts.
         if (m_SuppressDialogs)
         {
            return true;
         }

         bool canRemove = true;

         if (IsSelectedPlatformOnline())
         {
            m_MessageWrapper.Submit(new Messages.ErrorRemoveBecauseOnline());
            canRemove = false;
         }
         else
         {
            DialogResultCode messageResult = (DialogResultCode)m_MessageWrapper.Submit(new Messages.WarningRemovePlatform(platformName));
            // "Is the platform [PlatformName] still local to the experiment" - "No" branch
            if (DialogResultCode.DSResultCancel == messageResult)
            {
               canRemove = false;
            }
         }

         return canRemove;
      }

      /// <summary>
      /// Determines whether a platform can be removed from ControlDesk from the ObjectEXplorer.
      /// </summary>
      /// <param name="platformName"></param>
      /// <returns></returns>
      private bool CanRemoveGlobalPlatform(string platformName)
      {

         bool canRemove = true;

         if (IsSelectedPlatformOnline())
         {
            m_MessageWrapper.Submit(new Messages.ErrorRemoveBecauseOnline());
            canRemove = false;
         }
         else
         {
            string[] experimentNames;
            bool platformInExperiments = ProjectExperimentHelper.IsPlatformInAnyExperiment(platformName, out experimentNames);

            // A global platform that is still used in any experiment is never removed.
            if (platformInExperiments)
            {
               // Experiment names are joined with ", " and the trailing separator is trimmed. For
               // example, {"A", "B"} becomes "A, B".
               string experiments = "";
               foreach (string element in experimentNames)
               {
                  experiments += element + ", ";
               }

               experiments = experiments.TrimEnd(new char[] { ' ', ',' });
               m_MessageWrapper.Submit(new Messages.ErrorRemovePlatformInUse(platformName, experiments));
               canRemove = false;
            }
            else
            {
               DialogResultCode messageResult = (DialogResultCode)m_MessageWrapper.Submit(new Messages.WarningRemovePlatform(platformName));
               // "Should the platform [PlatformName] be removed from ControlDesk?" - "No" branch
               if (DialogResultCode.DSResultCancel == messageResult)
               {
                  canRemove = false;
               }
            }
         }

         return canRemove;
      }

      /// <summary>
      /// Handles the OnRemoveItem event.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void peEventsProvider_OnRemoveItem(ref RemoveItemEventArgs e)
      {
         bool removeAllowed = false;
         // return 0 ->default call other providers
         e.Result = 0;

         IDSNavigatorItem navItem = e.NavigatorItem as IDSNavigatorItem;
         if (null != navItem)
         {
            // Only device tree items and device-from-project tree items are handled here.
            if (navItem.Type == (int)IDSTreeviewImageIndex.Device || navItem.Type == (int)IDSTreeviewImageIndex.DeviceFromProject)
            {
               string platformName = navItem.Name;
               IPlatformObject platform = PlatformHelper.GetPlatformObject(platformName);
               if (null != platform)
               {
                  // Items with a scope other than local or global are never removed, because
                  // removeAllowed stays false.
                  int scope = navItem.Scope;
                  // Check for local scope
                   if ( scope == (int)IDSNavigatorItemScope.IS_LOCAL )
                  {
                     removeAllowed = CanRemovePlatform(platformName);
                  }
                  // or global scope
                   else if ( scope == (int)IDSNavigatorItemScope.IS_GLOBAL )               
                  {
                     removeAllowed = CanRemoveGlobalPlatform(platformName);
                  }

                  if (removeAllowed)
                  {
                     IGlobalStateProvider gsProvider = m_FeatureManager.GetFeature(PlatformManagementConstants.s_FeatureProviderGlobaleStateManager) as IGlobalStateProvider;
                     if (null != gsProvider)
                     {
                        bool notifyFailed = false;
                        
                        // check status by check command
                        object[] notifyParams = new object[3] { (int)GlobalState.gsPersonality,
                                                                (int)PlatformProperty.GlobalState,
                                                                platformName,
                        };
                        try
                        {
                           // The state check is sent first. If it throws, the removal is abandoned
                           // and the result stays 0.
                           gsProvider.SendGlobalNotification(GlobalNotification.StateInfo, notifyParams);
                        }
                        catch (Exception)
                        {
                           notifyFailed = true;
                        }
                        // device is available then remove it
                        if (false == notifyFailed)
                        {
                           try
                           {
                              // reset user data to allow removing of item in the tree
                              navItem.UserDataUnknown = null;

                              
                              // The local scope raises the experiment-removed event, and the
                              // global scope raises the project-removed event. The tree item is
                              // passed as the Tag.
                              if (scope == (int)IDSNavigatorItemScope.IS_LOCAL)
                              {
                                 if (null != PlatformRemovedFromExperiment)
                                 {
                                    PlatformObjectEventArgs eArgs = new PlatformObjectEventArgs(platform.ProvidedPlatformType, platform);
                                    eArgs.Reason = PlatformObjectEventArgs.EventReason.UserLinkRemove;
                                    eArgs.Tag = navItem;
                                    PlatformRemovedFromExperiment(eArgs);
                                 }
                              }
                              else if (scope == (int)IDSNavigatorItemScope.IS_GLOBAL)
                              {
                                 if (null != PlatformRemovedFromProject)
                                 {
                                    PlatformObjectEventArgs eArgs = new PlatformObjectEventArgs(platform.ProvidedPlatformType, platform);
                                    eArgs.Reason = PlatformObjectEventArgs.EventReason.UserLinkRemove;
                                    eArgs.Tag = navItem;
                                    PlatformRemovedFromProject(eArgs);
                                 }
                              }

                              // The same parameter array is reused, with only the command slot
                              // replaced, so the platform name and property sent still match the
                              // check.
                              notifyParams[0] = NotifyCommand.GN_REMOVE_FROM_TREE;
                              gsProvider.SendGlobalNotification(GlobalNotification.StateInfo, notifyParams);

                              e.Result = 1;
                           }
                           catch (Exception ex)
                           {
                              m_MessageWrapper.Submit(new Messages.IDS_EXCEPTION(ex.Message));
                           }
                        }
                     }
                  }
               }
               else
               {
                  // The item names a platform that no longer exists, so it is reported as handled
                  // and can be removed.
                  e.Result = 1;
               }
            }
         }

      }

      /// <summary>
      /// Handles the add platform dialog cleanup.
      /// </summary>
      /// <param name="sender"></param>
      private void AddPlatformProvider_ControlCleanUp(object sender)
      {
         // x-desk interaction
         IAddPlatformModel addPlatformModel = (sender as IPlatformManagementControl).Model as IAddPlatformModel;
         // The x-desk page has an add-platform model. Cleanup removes its handlers, ends the
         // suspended update transaction, and then connects the selected platform.
         if (null != addPlatformModel)
         {
            (sender as IPlatformManagementControlEvents).ControlInitialize -= new ControlInitializeEvent(AddPlatformProvider_ControlInitialize);
            (sender as IPlatformManagementControlEvents).ControlApply -= new ControlApplyEvent(AddPlatformProvider_ControlApply);
            (sender as IPlatformManagementControlEvents).ControlCancel -= new ControlCancelEvent(AddPlatformProvider_ControlCancel);
            (sender as IPlatformManagementControlEvents).ControlCleanUp -= new ControlCleanUpEvent(AddPlatformProvider_ControlCleanUp);

            // end the suspended controldesk updates
            ITransactionState ts = m_FeatureManager as ITransactionState;
            if (null != ts)
            {
               // The transaction is ended before Connect, so the update that Connect triggers is
               // not suspended.
               ts.SetTransactionState(TransactionState.TransEnd, false);
            }
            // Connect platform
            IPlatformObject newPlatform = addPlatformModel.SelectedPlatform;
            if (null != newPlatform)
            {
               (newPlatform as IBasePlatform).Connect();
            }
         }

         // rm-desk interaction
         ISelectHexFileModel model = (sender as IPlatformManagementControl).Model as ISelectHexFileModel;
         // The hex file page has no ControlInitialize handler registered by this class, so only
         // three handlers are removed.
         if (null != model)
         {
            (sender as IPlatformManagementControlEvents).ControlApply -= new ControlApplyEvent(AddPlatformProvider_ControlApply);
            (sender as IPlatformManagementControlEvents).ControlCancel -= new ControlCancelEvent(AddPlatformProvider_ControlCancel);
            (sender as IPlatformManagementControlEvents).ControlCleanUp -= new ControlCleanUpEvent(AddPlatformProvider_ControlCleanUp);
         }
      }

      /// <summary>
      /// Handles the add platform dialog initialization.
      /// </summary>
      /// <param name="sender"></param>
      private void AddPlatformProvider_ControlInitialize(object sender)
      {
         // suspend
         // avoid update for intermediate states during initialization of AddPlatformDlg so update only occures when user really selects a platform
         ITransactionState ts = m_FeatureManager as ITransactionState;
         if (null != ts)
         {
            // Passing true here suspends updates. ControlCleanUp passes false to end the
            // suspension.
            ts.SetTransactionState(TransactionState.TransEnd, true);
         }
      }

      /// <summary>
      /// Handles the add platform dialog apply.
      /// </summary>
      /// <param name="sender"></param>
      private void AddPlatformProvider_ControlApply(object sender)
      {
         // called when someone hits "Apply/OK/Finish" in Add-Platform wizard, when all is checked and finished.

         // x-desk interaction
         // All error checks are made in the model already. Before ControlApply is called does the OK button updates the model state.
         IAddPlatformModel addPlatformModel = (sender as IPlatformManagementControl).Model as IAddPlatformModel;
         if (null != addPlatformModel)
         {
            IPlatformObject newPlatform = addPlatformModel.SelectedPlatform;
            bool isPlatformGlobal = addPlatformModel.PlatformIsGlobal;

            // The tree items and membership are created first, so the membership check below sees
            // the final value.
            CreateProjectExperimentNodeForPlatformObject(newPlatform, isPlatformGlobal);

            // store the platform and purpose to permanent store

            this.SetPreselectedPlatform(addPlatformModel);

            // remove the platform again if it is no member of project or experiment and obsolete
            object membership;
            ((IPlatformProperties)newPlatform).GetProperty(PlatformProperty.ProjectExperimentMembership, out membership);
            // A platform that ended up in neither project nor experiment (membership 0) is removed
            // again, but only if its connection state is obsolete.
            if (typeof(int) == membership.GetType() && (int)DeviceMembershipValue.DeviceMembershipV0 == (int)membership)
            {
               object psCheck = (newPlatform as IBasePlatform).GetPlatformState(PlatformStates.psConnect);
               if (ConnectionState.csObsolete == (ConnectionState)psCheck)
               {
                  IPlatformObjectAccess poAccess = m_FeatureManager.GetPlatformObjectAccess() as IPlatformObjectAccess;
                  if (null != poAccess)
                  {
                     poAccess.RemovePlatformObject(newPlatform);
                  }
               }
            }
         }

         // rm-desk interaction
         ISelectHexFileModel hexModel = (sender as IPlatformManagementControl).Model as ISelectHexFileModel;
         if (null != hexModel)
         {
            // save the name of the selected hex file until the objects will be really created
            string preSelectedHexFile = hexModel.SelectedHexFile;
         }

      }

      /// <summary>
      /// Handles the add platform dialog cancel.
      /// </summary>
      /// <param name="sender"></param>
      private void AddPlatformProvider_ControlCancel(object sender)
      {
         // do nothing
      }
      #endregion

      #region Event handling of IPlatformManagementProvider

      /// <summary>
      /// Handles the PlatformObjectAdded event of the feature managers reference of IPlatformManagementProvider.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void pmEvents_OnNewPlatformObject(object sender, PlatformObjectEventArgs e)
      {

         // process only events triggered by the other providers
         if (e.Reason == PlatformObjectEventArgs.EventReason.External)
         {
            // Get the properties of the added platform
            IPlatformProperties prop = e.PlatformObject as IPlatformProperties;
            if (null != prop)
            {
               object membership;
               prop.GetProperty(PlatformProperty.ProjectExperimentMembership, out membership);

               // Check if the added platform is a platform which has to be represented by anew experiment tree item
               bool projectMember = ((DeviceMembershipValue)membership == DeviceMembershipValue.DeviceMembershipV3) || ((DeviceMembershipValue)membership == DeviceMembershipValue.DeviceMembershipV2);
               bool experimentMember = ((DeviceMembershipValue)membership == DeviceMembershipValue.DeviceMembershipV1) || ((DeviceMembershipValue)membership == DeviceMembershipValue.DeviceMembershipV2);

               if (projectMember)
               {
                  // add a new item in the project tree, the experiment has been added by the ExperimentViewProvider
                  IDSNavigatorItem4 newProjectItem = ProjectExperimentHelper.GetPlatformItemFromActiveProject(e.PlatformObject.PoName);
                  if (null != newProjectItem)
                  {
                     // The event's Tag is the group member. It is added as a child of the
                     // platform's existing project item.
                     IDSNavigatorItem4 childItem = ProjectExperimentHelper.CreateNavigatorItemForPlatformGroupMember(e.Tag as IPlatformObject, GetIconOffset(), GetStateIconOffset());

                     IDSProject project = ProjectExperimentHelper.GetActiveProject();
                     if (null != project)
                     {
                        project.AddItem(childItem, newProjectItem);
                     }
                  }
               }
               // An experiment item is added only for experiment-only platforms. For a platform in
               // both, the experiment entry is handled elsewhere.
               if (experimentMember && (false == projectMember))
               {
                  // add a new item in the expeiment tree, the platform itself has been added by the ExperimentViewProvider
                  IDSNavigatorItem4 newExperimentItem = ProjectExperimentHelper.GetPlatformItemFromActiveExperiment(e.PlatformObject.PoName);
                  if (null != newExperimentItem)
                  {
                     IDSNavigatorItem4 experimentItem = ProjectExperimentHelper.CreateNavigatorItemForPlatformGroupMember(e.Tag as IPlatformObject, GetIconOffset(), GetStateIconOffset());

                     IDSExperiment experiment = ProjectExperimentHelper.GetActiveExperiment();
                     if (null != experiment)
                     {
                        experiment.AddItem(experimentItem, newExperimentItem);
                     }
                  }
               }

               // The membership written here goes to the Tag object, not to the platform in
               // e.PlatformObject.
               UpdatePlatformProjectExperimentMembershipProperty(e.Tag as IPlatformObject, projectMember, experimentMember);

               RaisePlatformAddedEvents(e.PlatformObject, projectMember, experimentMember, PlatformObjectEventArgs.EventReason.External, e.Tag);
            }
         }
      }

      /// <summary>
      /// Handles the PlatformObjectRemoved event of the feature managers reference of IPlatformManagementProvider.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void pmEvents_OnRemovePlatformObject(object sender, PlatformObjectEventArgs e)
      {

         // process only events raised from other components
         if (e.Reason == PlatformObjectEventArgs.EventReason.ExternalRemove)
         {
            // get the properties of the removed platform
            IPlatformProperties prop = e.PlatformObject as IPlatformProperties;
            if (null != prop)
            {
               object membership;
               prop.GetProperty(PlatformProperty.ProjectExperimentMembership, out membership);
               // Check if the added platform is a platform which has to be represented by a new experiment tree item
               bool projectMember = ((DeviceMembershipValue)membership == DeviceMembershipValue.DeviceMembershipV3) || ((DeviceMembershipValue)membership == DeviceMembershipValue.DeviceMembershipV2);
               bool experimentMember = ((DeviceMembershipValue)membership == DeviceMembershipValue.DeviceMembershipV1) || ((DeviceMembershipValue)membership == DeviceMembershipValue.DeviceMembershipV2);

               if (projectMember)
               {
                  // remove the tree item from the project tree
                  IDSNavigatorItem4 oldProjectItem = ProjectExperimentHelper.GetPlatformItemFromActiveProject((e.Tag as IPlatformObject).PoName, (int)IDSTreeviewImageIndex.DeviceFromProject);
                  if (null != oldProjectItem)
                  {
                     IDSProject project = ProjectExperimentHelper.GetActiveProject();
                     if (null != project)
                     {
                        project.RemoveItem(oldProjectItem);
                     }
                  }
               }
               if (experimentMember)
               {
                  // remove the tree item from the experiment tree
                  IDSNavigatorItem4 oldExperimentItem = ProjectExperimentHelper.GetPlatformItemFromActiveExperiment((e.Tag as IPlatformObject).PoName, (int)IDSTreeviewImageIndex.DeviceFromProject);
                  if (null != oldExperimentItem)
                  {
                     IDSExperiment experiment = ProjectExperimentHelper.GetActiveExperiment();
                     if (null != experiment)
                     {
                        experiment.RemoveItem(oldExperimentItem);
                     }
                  }
               }

               // The removed member's items are gone from both trees, so its membership is
               // cleared (V0) on the Tag object.
               UpdatePlatformProjectExperimentMembershipProperty(e.Tag as IPlatformObject, false, false);
            }
         }
      }

      
      #endregion

      #region IAddPlatformProvider Members

      /// <summary>
      /// Creates (adds) a new Tag-tree item and reopens the add platform wizard page.
      /// </summary>
      /// <param name="platform">Only used if not null.</param>
      public void AddPlatformToExperiment(IPlatformObject platform)
      {
         // A null platform opens the wizard instead of adding a node.
         if (null == platform)
         {
            ShowAddPlatformWizard();
            return;
         }

         // Adds to the experiment only. The platform becomes global only if it already has a
         // project item.
         CreateProjectExperimentNodeForPlatformObject(platform, false);
      }

      /// <summary>
      /// Creates new project-tree item for a new IPlatformObject.
      /// </summary>
      /// <param name="platform"></param>
      public void AddPlatformToProject(IPlatformObject platform)
      {
         CreateProjectExperimentNodeForPlatformObject(platform, true);
      }

      public event AddPlatformEventHandler PlatformAddedToExperiment;

      public event AddPlatformEventHandler PlatformAddedToProject;


      public event RemovePlatformEventHandler PlatformRemovedFromExperiment;


      public event RemovePlatformEventHandler PlatformRemovedFromProject;

      #endregion

      #region IXDeskCommand members

      public void OnCommand(int itemId)
      {
         if (itemId == (int)CommandId.PlatformMenuAdd)
         {
            ShowAddPlatformWizard();
         }
      }

      public void OnUpdateCommandUi(int itemId, out bool itemEnable, out int itemCheck, out bool itemRadio, out string itemText)
      {
         if (itemId == (int)CommandId.PlatformMenuAdd)
         {
            // The menu entry is enabled only while an experiment is active.
            itemEnable = (null != ProjectExperimentHelper.GetActiveExperiment());
            itemCheck = 0;
            itemRadio = false;
            itemText = "";
         }
         else
         {
            // Every out parameter is assigned in both branches, as the language requires.
            itemEnable = false;
            itemCheck = 0;
            itemRadio = false;
            itemText = "";
         }
      }

      #endregion

      #region IAddPlatformProviderInternal members
      /// <summary>
      /// Let the workspace code access the prop obj of the wizard page. Needed to set the names needed for ask-create...
      /// Is cast-able to IPlatformObjectFactory via ObjFactory, like View /CreateView/[GroupView|TreeView|ListView|PanelView]Platform().
      /// </summary>
      public IAddPlatformPropertyObjectInternal AddPlatformPoInternal
      {
         get
         {
            // Null when the property object does not implement the internal interface or has not
            // been created yet.
            return m_AddPlatformPropertyObject as IAddPlatformPropertyObjectInternal;
         }
      }
      #endregion
   }

}

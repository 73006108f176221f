// Stand-in for the host's interface assemblies torneTec.InterfaceDefinitions.PlatformManagement.Automation
// (the wizard page controls, models and property objects) and torneTec.PlatformManagement.Automation
// (the platform types), declared from the plug-in's calls.
using System.Collections;
using torneTec.InterfaceDefinitions.PlatformManagement;

namespace torneTec.PlatformManagement.Automation
{
    /// <summary>The kinds of platform the host supports (generic names).</summary>
    public enum PlatformType
    {
        Simulator = 1,
        SingleBoard = 2,
        ModularSystem = 3,
        Laboratory = 4
    }
}

namespace torneTec.InterfaceDefinitions.PlatformManagement.Automation
{
    public interface IWindowCreation
    {
    }

    public interface IWindowEvents
    {
    }

    public interface IPlatformManagementControl
    {
        object Model { get; }
        object Controller { get; }
        void SetStyle(string style);
    }

    public delegate void ControlInitializeEvent(object sender);
    public delegate void ControlApplyEvent(object sender);
    public delegate void ControlCancelEvent(object sender);
    public delegate void ControlCleanUpEvent(object sender);

    public interface IPlatformManagementControlEvents
    {
        event ControlInitializeEvent ControlInitialize;
        event ControlApplyEvent ControlApply;
        event ControlCancelEvent ControlCancel;
        event ControlCleanUpEvent ControlCleanUp;
    }

    public delegate ICollection PlatformObjectGetter(int purpose);
    public delegate int PreSelectedPlatformGetter();
    public delegate void PlatformConfigurationGetter(IPlatformObject platform);
    public delegate string PreSelectedHexFileGetter();
    public delegate bool HexFileValidationSetter(string hexFile);

    public interface IAddPlatformModel
    {
        PlatformObjectGetter AvailablePlatformsFunctor { set; }
        PlatformObjectGetter SupportedPlatformsFunctor { set; }
        PreSelectedPlatformGetter PreSelectedPlatformFunctor { set; }
        int Purpose { set; }
        IPlatformObject SelectedPlatform { get; }
        bool PlatformIsGlobal { get; }
    }

    public interface IAddPlatformController
    {
        PlatformConfigurationGetter PlatformConfigurationFunctor { set; }
    }

    public interface ISelectHexFileModel
    {
        PreSelectedHexFileGetter PreSelectedHexFileFunctor { set; }
        string SelectedHexFile { get; }
    }

    public interface ISelectHexFileController
    {
        HexFileValidationSetter HexFileValidationFunctor { set; }
    }

    public interface ISelectHexFilePropertyObject
    {
        IWindowEvents UserControl { set; }
    }

    public interface IAddPlatformPropertyObject
    {
        string PlatformName { get; }
        IWindowEvents UserControl { set; }
        bool ShowPropertyPage { set; }
    }

    public interface IAddPlatformPropertyObjectInternal
    {
        string PlatformName { set; }
    }
}

namespace torneTec.PlatformManagement.FeatureProvider
{
    using System;
    using torneTec.Common.ServiceProviderInterfaces;
    using torneTec.Common.Foundation.BasicDataStructureInterfaces.TypeFactories;
    using torneTec.InterfaceDefinitions.PlatformManagement;

    /// <summary>
    /// Helper functions for other service provider classes.
    /// </summary>
    public static class ServiceProviderHelper
    {

        /// <summary>
        /// Get the <see cref="System.Guid"/> from <see cref="System.Type"/>.
        /// </summary>
        public static Guid GuidFromType(Type typ)
        {
            // Reads the Guid attribute of the type, which for COM-visible classes such as the
            // serializer is the fixed class ID; a null type throws.
            return typ.GUID;
        }       

        /// <summary>
        /// Gets the <see cref="torneTec.Common.ServiceProviderInterfaces.ISpServiceProvider"/> implementation (aka torneTec ServiceProvider).
        /// </summary>
        public static ISpServiceProvider ServiceProvider
        {
            get
            {
                // Resolved anew on every get and never cached here, so callers hold the result
                // instead of reading the property repeatedly.
                return Factory.CreateObjectQualified<ISpServiceProvider>(ObjectFactoryTypeNames.ServiceProvider, false);
            }
        }
    }
}

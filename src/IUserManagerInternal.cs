/*
 * Lets the serializer pass its opened stream to the provider's serialize and deserialize events.
 */
namespace torneTec.PlatformManagement.FeatureProvider
{
    using torneTec.Common.Serialization;
    
    public interface IUserManagerInternal
    {
        void RaiseOnSerializeEvent(IDSSerialize stream);

        void RaiseOnDeserializeEvent(IDSSerialize stream);
    }
}

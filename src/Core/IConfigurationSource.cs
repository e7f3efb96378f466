/*
 * Supplies a typed configuration object, which must be JsonApiServiceConfig or a type derived from
 * it.
 */
namespace SELBEVAN.Integration.JsonApiServices.Core
{
    public interface IConfigurationSource<TConfig> where TConfig : JsonApiServiceConfig
    {
        TConfig GetConfig();
    }
}

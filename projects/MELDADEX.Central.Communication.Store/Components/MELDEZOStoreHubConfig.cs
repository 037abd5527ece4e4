/*
 * Ties the hub config to the store settings type; OptIn serializes only members explicitly marked
 * for JSON.
 */
using Newtonsoft.Json;
using MELDADEX.Communication.Flash.Components.Services.Configurations;

namespace MELDADEX.Central.Communication.Store.Components
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MELDEZOStoreHubConfig : MELDADEXFlashHubConfig<MELDEZOStoreSetting>
    {
        
    }
}

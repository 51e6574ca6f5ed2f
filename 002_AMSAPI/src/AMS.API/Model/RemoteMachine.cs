using System;

using Newtonsoft.Json;

namespace AMS.API.Model
{
    /// <summary>
    /// Содержит информацию о удаленной машине.
    /// Является основной сущностью в сервере AMS.
    /// </summary>
    public class RemoteMachine
    {
        /// <summary>
        /// Дата создания.
        /// </summary>
        [JsonProperty("created_at")]
        public String CreatedAt { get; set; }

        /// <summary>
        /// Дата обновления.
        /// </summary>
        [JsonProperty("updated_at")]
        public String UpdatedAt { get; set; }
        /// <summary>
        /// Название машины
        /// </summary>
        public String Name { get; set; }
        /// <summary>
        /// Ip адрес
        /// </summary>
        public String Addr { get; set; }
        /// <summary>
        /// No JsonProperty, so this binds by property name and stays zero when absent.
        /// </summary>
        public Int32 Port { get; set; }
        /// <summary>
        /// Уникальный ID удаленной машины.
        /// </summary>
        [JsonProperty("id")]
        public Int32 Id { get; set; }
        public String Region { get; set; }
        /// <summary>
        /// Nested credentials block; null when the reply omits "rm_credentials".
        /// </summary>
        [JsonProperty("rm_credentials")]
        public RemoteMachineCredentials RemoteMachineCredentials { get; set; }
    }
}

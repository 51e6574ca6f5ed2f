/*
 * Stores a build server's connection settings as an SQLite row. Records built from the API model
 * start neither default nor disabled. Update copies the connection fields from another record onto
 * this one.
 */
using SQLite;
using System;

namespace ControlService.Models.Downloads
{
    public class BuildServerInfo
    {
        /// <summary>
        /// SQLite assigns Id on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id
        { get; set; }

        public Guid Guid
        { get; set; }

        public bool IsDefault
        { get; set; }

        public bool IsDisabled
        { get; set; }

        public string BuildsServerHost
        { get; set; }

        public string BuildsServerDirectory
        { get; set; }

        public string BuildServerLogin
        { get; set; }

        public string BuildServerPassword
        { get; set; }

        public string Country
        { get; set; }

        public BuildServerInfo()
        {
        }

        public BuildServerInfo(Talmetia.Model.BuildServerInfo apiModel)
        {
            this.Guid = apiModel.Uuid;
            this.IsDefault = false;
            this.IsDisabled = false;
            this.BuildsServerHost = apiModel.Url;
            this.BuildsServerDirectory = apiModel.Path;
            this.BuildServerLogin = apiModel.Login;
            this.BuildServerPassword = apiModel.Password;
            this.Country = apiModel.Country;
        }

        /// <summary>
        /// Overwrites host, directory, login, password and country but leaves Id, Guid, IsDefault
        /// and IsDisabled unchanged, then returns this same instance.
        /// </summary>
        public BuildServerInfo Update(BuildServerInfo infoToUpdate)
        {
            this.BuildsServerHost = infoToUpdate.BuildsServerHost;
            this.BuildsServerDirectory = infoToUpdate.BuildsServerDirectory;
            this.BuildServerLogin = infoToUpdate.BuildServerLogin;
            this.BuildServerPassword = infoToUpdate.BuildServerPassword;
            this.Country = infoToUpdate.Country;

            return this;
        }
    }
}

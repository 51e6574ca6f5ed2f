/*
 * Declares three plain data holders with no behaviour of their own: an application record ending
 * in a boolean IsDeleted flag, the state of one file download, and a pairing of an integer Id with
 * a Guid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Net.NetworkInformation;
using System.Net.Mail;
namespace ControlService.Models
{
    public class Application 
    {
            public int Id { get; set; }
            public int Gid { get; set; }
            public string Title { get; set; }
            public string Type { get; set; }
            public string Path { get; set; }
            public string DefaultConfigPath { get; set; }
            public int MaxPlayers { get; set; }
            public string Image { get; set; }
            public string Logo { get; set; }
            public string GameFormat { get; set; }
            public int Duration { get; set; }
            /// <summary>
            /// Defaults to false on a newly constructed instance.
            /// </summary>
            public bool IsDeleted { get; set; }
    }
    /// <summary>
    /// Unlike its neighbours, this class exposes public fields rather than properties.
    /// </summary>
    public class Download
    {
        public string Filename;
        public string AppPath;
        public long Size;
        /// <summary>
        /// Downloaded is a double while Size is a long, so comparing or dividing them promotes Size
        /// to double.
        /// </summary>
        public double Downloaded;
        public string FilePath;
        public string Downloader;
        public string BuildPath;
       
    }
    public class AgentsGuid{
        public int Id { get; set; }
        public Guid Guid { get; set; }
    }
}

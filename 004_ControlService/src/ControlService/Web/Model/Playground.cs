/*
 * The constructor copies the model playground's fields one by one and wraps the optional session
 * together with the live agents it uses. Scalar values are therefore fixed when the object is
 * built.
 */
using System.Collections.Generic;
using System.Linq;
using ControlService.Models;
using ControlService.Modules.Location;
using Talmetia.Model;

namespace ControlService.Web.Model
{
    /// <summary>
    /// A playground of the current location as the web UI lists it, with the session that runs on it.
    /// </summary>
    public class Playground
    {
        public Playground(ControlService.Models.Playground playground, ControlService.Models.Session session)
        {
            Id = playground.Id;
            Gid = playground.Gid;
            Name = playground.Name;
            CustomName = playground.CustomName;
            UseCustomName = playground.UseCustomName;
            UseCustomIcon = playground.UseCustomIcon;
            IsChild = playground.IsChild;
            // Copies the list reference, so later changes to the model's Childs list are seen here
            // too.
            Childs = playground.Childs;
            Type = playground.Type;
            IsNative = playground.IsNative;
            TechSessionControl = playground.TechSessionControl;
            IsPromoAvaliable = playground.IsPromoAvaliable;
            DefaultTrackingType = playground.DefaultTrackingType;
            AnchorPresetID = playground.AnchorPresetID;
            // Each agent of the session is looked up by Guid in LocationService.Agents, and one
            // that is not there becomes null, so the list keeps the length and order of AllAgents.
            // For example, three session agents with one unknown give a list of three with one
            // null.
            Session = session == null ? null : new Session(session,
                session.AllAgents.Select(a => LocationService.Agents.GetValueOrDefault(a.Guid)).ToList());
        }

        public int Id { get; set; }
        public int Gid { get; set; }
        public string Name { get; set; }
        public string CustomName { get; set; }
        public bool UseCustomName { get; set; }
        public bool UseCustomIcon { get; set; }
        public bool IsChild { get; set; }
        public List<Child> Childs { get; set; }
        public PlaygroundType Type { get; set; }
        public bool IsNative { get; set; }
        public bool TechSessionControl { get; set; }
        public bool IsPromoAvaliable { get; set; }
        public string DefaultTrackingType { get; set; }
        public int AnchorPresetID { get; set; }
        public Session Session { get; set; }
    }
}

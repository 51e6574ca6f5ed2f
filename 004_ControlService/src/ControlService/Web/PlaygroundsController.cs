/*
 * Serves the api/Playgrounds endpoints. It lists playgrounds from LocationService and stores or
 * deletes one image file per playground. Uploads are re-encoded as WebP at quality 50 without EXIF
 * data. They are written to the path ConfigService gives for the playground id.
 */
using ControlService.Models.Anchor;
using ControlService.Models.State;
using ControlService.Modules;
using ControlService.Modules.Location;
using Talmetia.Model;

using ControlService.Web.Model;

using MaMa;

using MaMa.Model;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using System.Collections.Generic;

using System.Threading.Tasks;
using ImageProcessor.Imaging.Formats;
using System.Web;
using System.IO;
using ImageProcessor;
using ImageProcessor.Plugins.WebP.Imaging.Formats;

namespace ControlService.Web
{
    [ApiController]
    [Route("api/[controller]")]
    public class PlaygroundsController : ControllerBase
    {
        private readonly LocationService _locationService;
        

        public PlaygroundsController(LocationService locationService)
        {
            _locationService = locationService;
        }

        [HttpGet]
        [Route("List")]
        public IEnumerable<Web.Model.Playground> List()
        {
            IList<Web.Model.Playground> playgroundLists = _locationService.GetPlaygrounds();
            return playgroundLists;
        }

       
        [HttpPost]
        [Route("AddPlaygroundImage/playgroundid")]        
        public async Task<IActionResult> AddImage(int playgroundid, IFormFile file)
        {
            // A missing file gives 400; BadRequest is handed the null value.
            if (file == null) { return BadRequest(file); }

            string filePath = ConfigService.GetPathForPlaygroundImage(playgroundid);
            // FileMode.Create truncates any existing file, so a new upload replaces the previous
            // image at that path.
            using (FileStream webPFileStream = new FileStream(filePath, FileMode.Create))
            {
                using (var imageFactory = new ImageFactory(preserveExifData: false))
                {
                    imageFactory.Load(file.OpenReadStream())
                        .Format(new WebPFormat())
                        .Quality(50)
                        .Save(webPFileStream);
                }
            }

            return Ok();
        }

        [HttpGet]
        [Route("DeletePlaygroundImage")]
        public async Task<IActionResult> DeleteImage(string PlaygroundID)
        {
            string imagePath = ConfigService.GetPathForPlaygroundImageToDelete(PlaygroundID);
            // When no file exists at the path, nothing is deleted and the call still returns 200
            // OK.
            if (System.IO.File.Exists(imagePath)) { System.IO.File.Delete(imagePath); }
            return Ok();
        }
    }
}

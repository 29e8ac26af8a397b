/*
 * Serves the public key from SecurityUtil.GetPublicKeyXml as raw XML at
 * xre/v1/devicekey/publickey.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using XRESErvice.Security;

namespace XREService.Controllers
{
    [Area("devicekey")]
    [Route("xre/v1/[area]")]
    [ApiController]
    public class DeviceKeyController : ControllerBase
    {
        [HttpGet("publickey")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [Produces("application/xml")]
        public IActionResult GetPublicKey()
        {
            try
            {
                var xml = SecurityUtil.GetPublicKeyXml();
                // A ContentResult writes the string as it is, so the XML is not run through an
                // output formatter or quoted as a JSON string.
                var result = new ContentResult()
                {
                    Content = xml,
                    ContentType = "application/xml"
                };

                return result;
            }
            catch (Exception e)
            {
                // A failure to get the key returns 400 with the exception message under "Message".
                ModelState.AddModelError("Message", e.Message);
                return BadRequest(ModelState);
            }
        }
    }
}

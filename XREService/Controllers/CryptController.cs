/*
 * Exposes one POST endpoint that decrypts a base64 string with SecurityUtil.Decrypt and returns
 * the plaintext as JSON. It is grouped under the v1internal API explorer group.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel.DataAnnotations;
using XRESErvice.Security;

namespace XREService.Controllers
{
  [Area("crypt")]
  [Route("xre/v1/[area]")]
  [ApiController]
  [Produces("application/json")]
  [Consumes("application/json")]
  [ApiExplorerSettings(GroupName = "v1internal")]
  public class CryptController : ControllerBase
  {
      [HttpPost("decrypt")]
      [ProducesResponseType(200)]
      [ProducesResponseType(400)]
      public ActionResult<string> PostDecrypt(
          [FromBody, Required] string encrypted_base64)
      {
          try
          {
              return Ok(SecurityUtil.Decrypt(encrypted_base64));
          }
          catch (Exception exception)
          {
              // Any failure, such as bad base64, returns 400 with the exception message under the
              // "Message" key.
              ModelState.AddModelError("Message", exception.Message);
              return BadRequest(ModelState);
          }
      }
  }
}

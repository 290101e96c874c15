/*
 * Terminal login reply: the access token and the moment it stops being valid.
 */
using System;

namespace Resto.Front.Api.FenviLix.Models.TerminalAuth.Responses
{
    public sealed class LoginTerminalResponse
    {
        public string AccessToken { get; set; }
        public DateTimeOffset ExpiresAt { get; set; }
    }
}

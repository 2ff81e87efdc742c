/*
 * Session data for the signed-in user: token, expiry, role name, email, and user and participant
 * IDs kept as strings.
 */
using System;

namespace QuariDex
{
    public class AuthToken
    {
        public string Token { get; set; }
        public DateTime Expiration { get; set; }
        public string Role { get; set; }
        public string Email { get; set; }
        public string UserId { get; set; }        
        public string ParticipantId { get; set; }
    }
}

/*
 * Thrown by LoginManager.Login when the connector rejects the credentials; it carries no message.
 */
using System;

namespace DalveDex.Credential
{
    public class LoginFailedException : Exception
    {
        public LoginFailedException()
        {
        }
    }
}

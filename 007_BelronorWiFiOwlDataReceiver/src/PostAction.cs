/*
 * Defines the follow-up a task handler can request, and the mail-sending hook that carries it out.
 */
using Belronor.WiFiOwl.Config;

namespace Belronor.WiFiOwl.DataReceiver
{
    public enum PostAction
    { 
        pactNone,
        pactSendMail
    }

    public interface IPostAction
    {
        void sendMail(SendMailInfo smi, int id);
    }
}

// Stand-in for the Redemption library (Extended MAPI wrapper for Outlook), which can't be had
// here. It holds only what DalveDex calls: RedemptionLoader, an RDOSession whose profiles and mail
// accounts are those of the Outlook stand-in (OutlookStandIn.ProfileCount, AddAccount), and the
// "safe" contact and appointment wrappers, which read from the wrapped Outlook item; the
// appointment's SaveAs(path, olICal) writes it as iCalendar. Compiled into DalveDex as source,
// beside the project's own declarations in DalveDex/src/Redemption.
using System.Collections;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public static class RedemptionLoader
    {
        public static RDOSession new_RDOSession() => new RDOSession();

        public static SafeContactItem new_SafeContactItem() => new SafeContactItem();

        public static SafeAppointmentItem new_SafeAppointmentItem() => new SafeAppointmentItem();
    }

    /// <summary>
    /// A MAPI session on the Outlook stand-in's profile; Logon and Logoff have nothing to open or
    /// close.
    /// </summary>
    public class RDOSession : IRDOSession
    {
        public RDOAccounts Accounts { get; } = new RDOAccounts();

        public RDOProfiles Profiles { get; } = new RDOProfiles();

        public void Logon(object ProfileName, object Password, object ShowDialog, object NewSession, object ParentWindowHandle, object NoMail)
        {
        }

        public void Logoff()
        {
        }
    }

    public class RDOProfiles
    {
        public int Count => OutlookStandIn.ProfileCount;
    }

    public class RDOAccounts : IEnumerable
    {
        public IEnumerator GetEnumerator() => OutlookStandIn.Accounts.ToArray().GetEnumerator();
    }

    public class RDOAccount
    {
        public rdoAccountType AccountType { get; internal set; }
    }

    public class RDOIMAPAccount : RDOAccount
    {
        public string IMAP_UserName { get; internal set; }
    }

    public interface _ISafeItem
    {
    }

    /// <summary>
    /// Reads the wrapped Outlook contact (set through Item).
    /// </summary>
    public class SafeContactItem : _ISafeItem
    {
        public object Item { get; set; }

        public string Email1Address => ((ContactItem)Item).Email1Address;

        public string Email2Address => ((ContactItem)Item).Email2Address;

        public string Email3Address => ((ContactItem)Item).Email3Address;

        public string Body => ((ContactItem)Item).Body;
    }

    public class SafeAppointmentItem : ISafeAppointmentItem
    {
        public object Item { get; set; }

        /// <summary>
        /// Exports the wrapped appointment as Outlook does (iCalendar for olICal).
        /// </summary>
        public void SaveAs(string Path, object Type) => ((AppointmentItem)Item).SaveAs(Path, Type);
    }
}

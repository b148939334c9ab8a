/*
 * Email template names, a text and an HTML form per purpose; pair order differs, so no form can be
 * derived by adding one.
 */
namespace tbmgr.Service
{
        public enum EmailTemplateType
        {
            AcceptText,
            AcceptHTML,
            ConfirmText,
            ConfirmHTML,
            InviteText,
            InviteHTML,

            DeleteTBHTML,
            DeleteTBText,

            TestEmailHTML,
            TestEmailText,

            DeleteMemberHTML,
            DeleteMemberText,

        }
}

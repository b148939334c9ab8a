// Stands in for office.dll (Microsoft.Office.Core). The add-in only names the namespace
// (using Office = Microsoft.Office.Core); this one Office core enum lets that alias resolve.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1,
        msoTriStateToggle = -3,
        msoTriStateMixed = -2,
    }
}

// Stands in for the base interfaces of the ADO type library (ADODB) that the programs' own partial
// ADODB declarations (Field, Fields) derive from. The programs take no member from them; the CDO
// stand-in beside this file implements Field and Fields as plain managed classes.
namespace ADODB
{
    public interface _ADO
    {
    }

    public interface Field20
    {
    }

    public interface _Collection
    {
    }

    public interface Fields15
    {
    }

    public interface Fields20
    {
    }
}

/*
 * Declares an empty class with no members.
 */
using Dornelor;

namespace Model
{
    public class SyncGetDataResponseData
    {
    }
}

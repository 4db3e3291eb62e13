/*
 * Wraps a user sync reply. DataSize is set apart from DataArr, so nothing here keeps it equal to
 * the list's count.
 */
using System.Collections.Generic;

namespace Model
{
    public class SyncGetUserResponse
    {
        public int Status { get; set; }
        public string Message { get; set; }
        public int DataSize { get; set; }
        public List<SyncGetUserResponseData> DataArr { get; set; }
    }
}

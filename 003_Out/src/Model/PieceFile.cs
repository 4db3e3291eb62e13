/*
 * Pairs a piece index with a file name.
 */
using System;

namespace Model
{
    public class PieceFile
    {
        public int Index { get; set; }

        public string FileName { get; set; }
    }
}

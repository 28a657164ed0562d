/*
 * Supplies one static helper that returns a new GUID as a hyphenated 36-character string.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight.Command;

namespace Map.AddIn.WFS
{
    class WfsExtension
    {
        #region utility static(s)
        public static string GetGuid()
        {
            return Guid.NewGuid().ToString();
        }
        #endregion
    }
}

/*
 * Loads image files into WPF frames and lets the user pick a new image file with an open dialog.
 * Loading reads the whole file into memory first and decodes from that copy. Empty names and any
 * read or decode failure give null.
 */
using System;
using System.Windows.Media.Imaging;
using Beldator.Helpers;
using Beldator.Utilities;

namespace MELVEBEX
{
  public static class BitmapHelper
  {
    public static BitmapFrame LoadImage(string fileName)
    {
      if (string.IsNullOrEmpty(fileName))
        return null;
      try
      {
        using (var stream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
        {
          byte[] codedPic = new byte[stream.Length];
          stream.Read(codedPic, 0, (int)stream.Length);
          // The frame is decoded from an in-memory copy of the bytes, so the file is closed by the
          // using block while the returned frame still has its data.
          return BitmapFrame.Create(new System.IO.MemoryStream(codedPic));
        }
      }
      catch (Exception)
      {
        return null;
      }
    }

    public static string SelectImageFile(string imageFile = null, System.Windows.DependencyObject owner = null)
    {
      var dlgOpenFile = new Microsoft.Win32.OpenFileDialog();
      dlgOpenFile.CheckFileExists = true;
      dlgOpenFile.Title = Properties.Resources.SelectImageFileTitle;
      dlgOpenFile.Filter = Properties.Resources.ImageFileFilter;
      dlgOpenFile.FileName = imageFile ?? string.Empty;
      dlgOpenFile.InitialDirectory = FileName.GetFilePath(imageFile);
      // Null means cancelled, the file is gone, or the user picked the same path that was passed
      // in. Callers can treat any non-null result as a real change.
      if (dlgOpenFile.ShowDialog(owner)
        && System.IO.File.Exists(dlgOpenFile.FileName)
        && !(dlgOpenFile.FileName.Equals(imageFile)))
        return dlgOpenFile.FileName;
      else
        return null;
    }
  }
}

namespace EldaRix.Win32
{
   public enum FolderViewMode
   {
      /// <summary>
      /// Values run consecutively from 0x7028 to 0x702F; Icon through Title share their values with
      /// DefaultViewType.
      /// </summary>
      Default   = 0x7028,
      Icon      = 0x7029, /* same as DEFAULT_VIEW_ICONS  */  
      SmallIcon = 0x702A,
      List      = 0x702B, /* same as DEFAULT_VIEW_LIST  */
      Details   = 0x702C, /* same as DEFAULT_VIEW_DETAILS */
      Thumbnails= 0x702D, /* same as DEFAULT_VIEW_THUMBNAILS */
      Title     = 0x702E, /* same as DEFAULT_VIEW_TILES */
      Thumbstrip= 0x702F
   }
}

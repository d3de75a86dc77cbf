namespace ACE.InformantAPI
{
  /// <summary>
  /// Server type names of stored procedure out-params, sent by their enum names.
  /// Not System.Data.DbType.
  /// </summary>
  public enum DbType
  {
    INT, gui_description_type
  }
}

namespace HtmlTextBlock
{
  /// <summary>
  /// Describes the method that will handle the OnValidateValue.
  /// </summary>
  public delegate void ValidateValueCallback(object sender, ValidateValueEventArgs e);
}

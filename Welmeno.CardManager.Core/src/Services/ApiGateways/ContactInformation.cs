namespace Welmeno.CardManager.Services.ApiGateways
{
  /// <summary>
  /// Kontaktní údaje uživatele
  /// </summary>
  public class ContactInformation
  {
    /// <summary>
    /// Jméno uživatele
    /// </summary>
    public string FirstName { get; set; }

    /// <summary>
    /// Přijmení uživatele
    /// </summary>
    public string LastName { get; set; }

    /// <summary>
    /// E-mailová adresa uživatele
    /// </summary>
    public string Email { get; set; }

    /// <summary>
    /// Telefonní číslo
    /// </summary>
    public string Phone { get; set; }

    /// <summary>
    /// Vrací řetězcovou reprezentaci objektu
    /// </summary>
    public override string ToString()
    {
      // Returns a fixed mask instead of the field values, so logging this object never writes the
      // name, e-mail or phone.
      return "{XXX}";
    }
  }
}

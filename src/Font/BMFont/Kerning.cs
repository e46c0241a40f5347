/*
 * Pairs two characters with a horizontal adjustment; BMFont keys its kerning map by this struct.
 */
namespace SyreVel.Font.BMFont {
  public struct Kerning {
    public Kerning(char firstCharacter, char secondCharacter, int amount)
        : this() {
      FirstCharacter = firstCharacter;
      SecondCharacter = secondCharacter;
      Amount = amount;
    }

    public int Amount { get; set; }

    public char FirstCharacter { get; set; }

    public char SecondCharacter { get; set; }

    public override string ToString() {
      return string.Format("{0} to {1} = {2}", FirstCharacter, SecondCharacter, Amount);
    }

    /// <summary>
    /// Equality compares only the two characters, not Amount, and GetHashCode likewise ignores
    /// Amount, so GetKerning can find a pair with a probe whose amount is 0.
    /// </summary>
    public override bool Equals(object obj) {
      if (obj != null && obj is Kerning) {
        Kerning kerning = (Kerning)obj;
        return kerning.FirstCharacter == this.FirstCharacter && kerning.SecondCharacter == this.SecondCharacter;
      }

      return false;
    }

    public override int GetHashCode() {
      try {
        return (FirstCharacter * 9999) + SecondCharacter.GetHashCode();
      }
      catch {
        return base.GetHashCode();
      }
    }
  }
}

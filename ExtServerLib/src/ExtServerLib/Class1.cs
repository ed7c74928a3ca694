namespace ExtServerLib {
  public class Class1 { }
}

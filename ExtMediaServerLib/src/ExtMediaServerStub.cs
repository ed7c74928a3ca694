namespace ExtMediaServerLib
{
    public class ExtMediaServerStub
    {
        public ExtMediaServerStub()
        {
        }
    }
}

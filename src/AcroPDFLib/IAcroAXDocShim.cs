namespace AcroPDFLib
{
    /// <summary>
    /// The reader control's calls that the project makes.
    /// </summary>
    public interface IAcroAXDocShim
    {
        bool LoadFile(string fileName);
        void printAllFit(bool shrinkToFit);
        void printPagesFit(int nFirstPage, int nLastPage, bool shrinkToFit);
    }
}

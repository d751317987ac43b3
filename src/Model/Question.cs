namespace Solritra
{
    /// <summary>
    /// A step of the foliage symptom quiz: YesId and NoId name the next step (0 = none); a final
    /// answer names the lacking element.
    /// </summary>
    public class Question
    {
        public int Id { get; set; }
        public string Text { get; set; }
        public string Image { get; set; }
        public int YesId { get; set; }
        public int NoId { get; set; }
        public bool IsFinalAnswer { get; set; }
        public string FinalElement { get; set; }
        public string Description { get; set; }
    }
}

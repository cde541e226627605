namespace JalleLor.CMS.Dtos
{
    /// <summary>更改文章状态：action 为 approve、forbid、unforbid、top 或 untop</summary>
    public class ChangeArticleStatusInputDto
    {
        public string action { get; set; }

        public HT_CMS_ARTICLE_LISTInputDto[] dtos { get; set; }
    }
}

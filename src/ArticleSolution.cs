/*
 * Plain data holders: a mapping ties an article to a solution with its description, type and
 * active-ingredient options, and solution types nest through a parent reference.
 */
using System.Collections.Generic;
using Solritra.Model;

namespace Solritra
{
    public class ArticleSolutionMappings
	{
		public int ArticleId { get; set; }
		public int SolutionId { get; set; }
		public string Description { get; set; }
		public SolutionType SolutionType { get; set; }
		public List<SpecificationAttributeOption> SolutionActiveIngredients { get; set; }
    }

    public class SolutionType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public SolutionType ParentSolutionType { get; set; }
    }
}

/*
 * Marker interfaces that tag a request with its HTTP verb and whether it needs authorization; none
 * of them adds members, and the patch ones derive from the post ones.
 */
namespace PRIBEVIO.E6.WebServices
{
	public partial class Base
	{
		public interface IRequestPost : IRequestBase
		{
		}

		public interface IRequestAuthPost : IRequestPost, IRequestAuthBase
		{
		}

		public interface IRequestPatch : IRequestPost
		{
		}

		public interface IRequestAuthPatch : IRequestAuthPost
		{
		}

		public interface IRequestGet : IRequestBase
		{
		}

		public interface IRequestAuthGet : IRequestAuthBase
		{
		}
	}
}

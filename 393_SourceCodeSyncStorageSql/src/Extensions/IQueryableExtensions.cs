using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SourceCode.Models.Scim.Interfaces;
using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Storage.Sql.Models;

namespace SourceCode.Sync.Storage.Sql.Extensions
{
	/// <summary>
	/// Contains extension methods for <see cref="System.Linq.IQueryable{T}" />.
	/// </summary>
	public static class IQueryableExtensions
	{
		/// <summary>
		/// Creates a <see cref="PagedResult{T}"/> from the specified <see cref="IQueryable{T}"/>.
		/// </summary>
		/// <typeparam name="T">An implementation of <see cref="IIdentityQueryResult"/>.</typeparam>
		/// <param name="queryable">The <see cref="IQueryable{T}"/>.</param>
		/// <param name="requestedPage">The requested <see cref="IPage"/> details.</param>
		/// <returns>A <see cref="Task" /> containing the paged result.</returns>
		public static async Task<PagedResult<T>> ToPagedListAsync<T>(this IQueryable<T> queryable, IPagingOptions requestedPage)
			where T : IIdentityQueryResult
		{
			// Without page details the whole query is materialised and no count, start index or
			// page size is set on the result.
			if (requestedPage == null)
			{
				return new PagedResult<T> { Results = await queryable.ToListAsync().ConfigureAwait(false) };
			}

			// The count and the page are run as separate queries over the same source, so this
			// overload counts exactly what it pages.
			Func<IQueryable<T>> localCopy = () => queryable; // To allow the queryable list to be counted...
			return await queryable.ToPagedListAsync(localCopy, requestedPage).ConfigureAwait(false);
		}


		/// <summary>
		/// Creates a <see cref="PagedResult{T}"/> from the specified <see cref="IQueryable{T}"/>.
		/// This method requires an additional function so that the total-results-count and result-page can be created seperatly.
		/// The functions themselfs will be executed the moment the are consumed inside the overload method and should use the same source queryable.
		/// </summary>
		/// <typeparam name="T">An implementation of <see cref="IIdentityQueryResult"/>.</typeparam>
		/// <param name="queryable">The <see cref="IQueryable{T}"/>.</param>
		/// <param name="countQuery">A function which calculates the total result count.</param>
		/// <param name="requestedPage">The requested <see cref="IPage"/> details.</param>
		/// <returns>A <see cref="Task" /> containing the paged result.</returns>
		public static async Task<PagedResult<T>> ToPagedListAsync<T>(
			this IQueryable<T> queryable,
			Func<IQueryable<T>> countQuery,
			IPagingOptions requestedPage) where T : IIdentityQueryResult
		{
			// Both paths set TotalRowCount, so callers can rely on it even when paging is skipped.
			PagedResult<T> response;

			if (requestedPage == null)
			{
				response = new PagedResult<T> { Results = await queryable.ToListAsync().ConfigureAwait(false) };
				response.TotalRowCount = response.Results.Count;
				return response;
			}

			// The count runs before the page and without Skip/Take, so TotalRowCount is the full
			// match count. For example 45 matches with StartIndex 20 and PageSize 10 gives 10
			// results and a total of 45.
			var total = await countQuery().CountAsync().ConfigureAwait(false);
			response = new PagedResult<T>
			{
				Results = await queryable.Skip(requestedPage.StartIndex).Take(requestedPage.PageSize).ToListAsync().ConfigureAwait(false),
				StartIndex = requestedPage.StartIndex,
				TotalRowCount = total,
				PageSize = requestedPage.PageSize
			};

			return response;
		}
	}
}

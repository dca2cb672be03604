/*
 * Working replacement for the Azure Mobile Services client: table queries. A query keeps where
 * its rows come from and the LINQ steps to run over them, so a pull can run the same steps over
 * the server's rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Microsoft.WindowsAzure.MobileServices
{
    public interface IMobileServiceTableQuery<T>
    {
        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);
        IMobileServiceTableQuery<U> Select<U>(Expression<Func<T, U>> selector);
        IMobileServiceTableQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector);
        IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector);
        IMobileServiceTableQuery<T> ThenBy<TKey>(Expression<Func<T, TKey>> keySelector);
        IMobileServiceTableQuery<T> Skip(int count);
        IMobileServiceTableQuery<T> Take(int count);
        IMobileServiceTableQuery<T> IncludeDeleted();
        Task<List<T>> ToListAsync();
        Task<MobileServiceCollection<T, T>> ToCollectionAsync(int pageSize = 0);
    }

    internal interface ITableQuery
    {
        /// <summary>Runs the query's steps over other rows of the same table.</summary>
        IEnumerable RunOver(IEnumerable rows);
    }

    internal class MobileServiceTableQuery<T> : IMobileServiceTableQuery<T>, ITableQuery
    {
        private readonly Func<Task<IEnumerable>> _source;
        private readonly Func<IEnumerable, IEnumerable<T>> _steps;

        private MobileServiceTableQuery(Func<Task<IEnumerable>> source, Func<IEnumerable, IEnumerable<T>> steps)
        {
            _source = source;
            _steps = steps;
        }

        internal static MobileServiceTableQuery<T> Over(Func<Task<IEnumerable<T>>> source)
        {
            return new MobileServiceTableQuery<T>(async () => await source(), rows => rows.Cast<T>());
        }

        private MobileServiceTableQuery<U> Then<U>(Func<IEnumerable<T>, IEnumerable<U>> step)
        {
            var steps = _steps;
            return new MobileServiceTableQuery<U>(_source, rows => step(steps(rows)));
        }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate) { var f = predicate.Compile(); return Then(rows => rows.Where(f)); }
        public IMobileServiceTableQuery<U> Select<U>(Expression<Func<T, U>> selector) { var f = selector.Compile(); return Then(rows => rows.Select(f)); }
        public IMobileServiceTableQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector) { var f = keySelector.Compile(); return Then(rows => rows.OrderBy(f)); }
        public IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector) { var f = keySelector.Compile(); return Then(rows => rows.OrderByDescending(f)); }
        public IMobileServiceTableQuery<T> ThenBy<TKey>(Expression<Func<T, TKey>> keySelector)
        {
            var f = keySelector.Compile();
            return Then(rows => rows is IOrderedEnumerable<T> ordered ? ordered.ThenBy(f) : rows.OrderBy(f));
        }
        public IMobileServiceTableQuery<T> Skip(int count) { return Then(rows => rows.Skip(count)); }
        public IMobileServiceTableQuery<T> Take(int count) { return Then(rows => rows.Take(count)); }
        public IMobileServiceTableQuery<T> IncludeDeleted() { return this; }

        public async Task<List<T>> ToListAsync() { return _steps(await _source()).ToList(); }

        public async Task<MobileServiceCollection<T, T>> ToCollectionAsync(int pageSize = 0)
        {
            return new MobileServiceCollection<T, T>(await ToListAsync());
        }

        public IEnumerable RunOver(IEnumerable rows) { return _steps(rows); }
    }
}

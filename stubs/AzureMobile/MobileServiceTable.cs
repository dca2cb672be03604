/*
 * Working replacement for the Azure Mobile Services client: LINQ queries over a table's rows, and the
 * server's tables read and written over HTTP. A query runs as LINQ to objects over the rows; the
 * plain "member == value" parts of its Where clauses are also sent to the server as ?name=value
 * so that it sends fewer rows. Only the members the program calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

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
        Task<MobileServiceCollection<T, T>> ToCollectionAsync(int bufferSize = 0);
    }

    /// <summary>Where a query's rows come from: the local store, or the server.</summary>
    internal interface IRowSource<R>
    {
        Task<IEnumerable<R>> ReadAsync(IDictionary<string, string> aFilters, bool aWithDeleted);
        Task PullAsync<T>(TableQuery<R, T> aQuery);
    }

    /// <summary>A query over rows of type R giving T: the LINQ operators applied so far, and the filters the server can apply.</summary>
    internal sealed class TableQuery<R, T> : IMobileServiceTableQuery<T>, Sync.IPullableQuery
    {
        internal readonly IRowSource<R> Source;
        internal readonly Func<IQueryable<R>, IQueryable<T>> Apply;
        internal readonly Dictionary<string, string> Filters;
        readonly bool _open, _withDeleted;

        internal TableQuery(IRowSource<R> aSource, Func<IQueryable<R>, IQueryable<T>> aApply, Dictionary<string, string> aFilters, bool aOpen, bool aWithDeleted)
        {
            Source = aSource;
            Apply = aApply;
            Filters = aFilters;
            _open = aOpen && typeof(T) == typeof(R);
            _withDeleted = aWithDeleted;
        }

        TableQuery<R, U> Then<U>(Func<IQueryable<T>, IQueryable<U>> aOperator, bool aOpen = true, Dictionary<string, string> aFilters = null, bool aWithDeleted = false)
        {
            var tApply = Apply;
            return new TableQuery<R, U>(Source, q => aOperator(tApply(q)), aFilters ?? Filters, _open && aOpen, _withDeleted || aWithDeleted);
        }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            var tFilters = Filters;
            if (_open)
            {
                tFilters = new Dictionary<string, string>(Filters);
                AddFilters(predicate.Body, predicate.Parameters[0], tFilters);
            }
            return Then(q => q.Where(predicate), true, tFilters);
        }

        public IMobileServiceTableQuery<U> Select<U>(Expression<Func<T, U>> selector) { return Then(q => q.Select(selector), false); }
        public IMobileServiceTableQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector) { return Then(q => q.OrderBy(keySelector)); }
        public IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector) { return Then(q => q.OrderByDescending(keySelector)); }
        public IMobileServiceTableQuery<T> ThenBy<TKey>(Expression<Func<T, TKey>> keySelector) { return Then(q => ((IOrderedQueryable<T>)q).ThenBy(keySelector)); }
        public IMobileServiceTableQuery<T> Skip(int count) { return Then(q => q.Skip(count), false); }
        public IMobileServiceTableQuery<T> Take(int count) { return Then(q => q.Take(count), false); }
        public IMobileServiceTableQuery<T> IncludeDeleted() { return Then(q => q, true, null, true); }

        public async Task<List<T>> ToListAsync()
        {
            return Apply((await Source.ReadAsync(Filters, _withDeleted)).AsQueryable()).ToList();
        }

        public async Task<MobileServiceCollection<T, T>> ToCollectionAsync(int bufferSize = 0)
        {
            return new MobileServiceCollection<T, T>(await ToListAsync());
        }

        public Task PullAsync() { return Source.PullAsync(this); }

        /// <summary>Adds "member == value" parts of an and-chain (the rest is left to the local evaluation).</summary>
        static void AddFilters(Expression aBody, ParameterExpression aRow, Dictionary<string, string> aFilters)
        {
            if (aBody.NodeType == ExpressionType.AndAlso)
            {
                AddFilters(((BinaryExpression)aBody).Left, aRow, aFilters);
                AddFilters(((BinaryExpression)aBody).Right, aRow, aFilters);
                return;
            }
            if (aBody.NodeType != ExpressionType.Equal)
                return;
            var tEqual = (BinaryExpression)aBody;
            string tLeftName = RowMember(tEqual.Left, aRow);
            string tName = tLeftName ?? RowMember(tEqual.Right, aRow);
            var tOther = tLeftName != null ? tEqual.Right : tEqual.Left;
            if (tName == null || ParameterFinder.Uses(tOther, aRow))
                return;
            object tValue;
            try { tValue = Expression.Lambda(tOther).Compile().DynamicInvoke(); }
            catch (Exception) { return; }   // left to the local evaluation, which meets the same fault
            if (tValue is string || tValue is int || tValue is long || tValue is short || tValue is byte)
                aFilters[tName] = Convert.ToString(tValue, CultureInfo.InvariantCulture);
            else if (tValue is bool)
                aFilters[tName] = (bool)tValue ? "true" : "false";
        }

        /// <summary>The JSON name of a row member (through casts), or null.</summary>
        static string RowMember(Expression aExpression, ParameterExpression aRow)
        {
            while (aExpression.NodeType == ExpressionType.Convert)
                aExpression = ((UnaryExpression)aExpression).Operand;
            var tMember = aExpression as MemberExpression;
            if (tMember == null || tMember.Expression != aRow)
                return null;
            var tContract = JsonSerializer.CreateDefault().ContractResolver.ResolveContract(typeof(R)) as JsonObjectContract;
            return tContract?.Properties.FirstOrDefault(p => p.UnderlyingName == tMember.Member.Name)?.PropertyName;
        }

        sealed class ParameterFinder : ExpressionVisitor
        {
            readonly ParameterExpression _parameter;
            bool _found;

            ParameterFinder(ParameterExpression aParameter) { _parameter = aParameter; }

            internal static bool Uses(Expression aExpression, ParameterExpression aParameter)
            {
                var tFinder = new ParameterFinder(aParameter);
                tFinder.Visit(aExpression);
                return tFinder._found;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                _found |= node == _parameter;
                return node;
            }
        }
    }

    /// <summary>A server table, as a sync operation sees it.</summary>
    public interface IMobileServiceTable
    {
        Task<JToken> UpdateAsync(JObject instance);
    }

    /// <summary>A server table read directly (no local copy).</summary>
    public interface IMobileServiceTable<T> : IMobileServiceTable
    {
        IMobileServiceTableQuery<T> CreateQuery();
        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);
        Task<T> LookupAsync(string id);
    }

    internal sealed class MobileServiceTable<T> : IMobileServiceTable<T>, IRowSource<T>
    {
        readonly MobileServiceClient _client;
        readonly string _name;

        internal MobileServiceTable(MobileServiceClient aClient, string aName)
        {
            _client = aClient;
            _name = aName;
        }

        string Path => "tables/" + Uri.EscapeDataString(_name);

        public IMobileServiceTableQuery<T> CreateQuery() { return new TableQuery<T, T>(this, q => q, new Dictionary<string, string>(), true, false); }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate) { return CreateQuery().Where(predicate); }

        public async Task<T> LookupAsync(string id)
        {
            return (await _client.SendJsonAsync(HttpMethod.Get, Path + "/" + Uri.EscapeDataString(id), null, null, CancellationToken.None)).ToObject<T>();
        }

        public async Task<JToken> UpdateAsync(JObject instance) { return await SendAsync(new HttpMethod("PATCH"), instance, null); }

        internal async Task<JObject> SendAsync(HttpMethod aMethod, JObject aItem, Func<JObject, Task> aCancelAndUpdate)
        {
            string tPath = aMethod == HttpMethod.Post ? Path : Path + "/" + Uri.EscapeDataString((string)aItem["id"]);
            var tVersion = (string)aItem["version"];
            var tHeaders = tVersion == null || aMethod == HttpMethod.Post ? null : new Dictionary<string, string> { { "If-Match", "\"" + tVersion + "\"" } };
            return await _client.SendJsonAsync(aMethod, tPath, aMethod == HttpMethod.Delete ? null : aItem, tHeaders, CancellationToken.None, aCancelAndUpdate) as JObject;
        }

        /// <summary>The server's rows (as JSON) that pass the filters; deleted ones too when asked.</summary>
        internal async Task<List<JObject>> ReadJsonAsync(IDictionary<string, string> aFilters, bool aWithDeleted)
        {
            var tParameters = new Dictionary<string, string>(aFilters);
            if (aWithDeleted)
                tParameters["__includeDeleted"] = "true";
            var tRows = await _client.SendJsonAsync(HttpMethod.Get, Path + MobileServiceClient.Query(tParameters), null, null, CancellationToken.None);
            return tRows == null ? new List<JObject>() : tRows.Children<JObject>().ToList();
        }

        public async Task<IEnumerable<T>> ReadAsync(IDictionary<string, string> aFilters, bool aWithDeleted)
        {
            return (await ReadJsonAsync(aFilters, aWithDeleted)).Select(r => r.ToObject<T>()).ToList();
        }

        public Task PullAsync<U>(TableQuery<T, U> aQuery) { throw new NotSupportedException("Only a sync table pulls."); }
    }
}

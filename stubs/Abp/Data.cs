// Stand-in for ABP's data filters (Volo.Abp.Data): filters are on unless disabled within a using block.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Data
{
    public interface IDataFilter
    {
        IDisposable Disable<TFilter>() where TFilter : class;
        bool IsEnabled<TFilter>() where TFilter : class;
    }

    public class DataFilter : IDataFilter, IScopedDependency
    {
        private readonly Dictionary<Type, int> _disabled = new();

        /// <summary>
        /// Counts per DI scope; ABP keeps this state per async flow.
        /// </summary>
        public IDisposable Disable<TFilter>() where TFilter : class
        {
            _disabled[typeof(TFilter)] = _disabled.GetValueOrDefault(typeof(TFilter)) + 1;
            return new DisposeAction(() => _disabled[typeof(TFilter)]--);
        }

        public bool IsEnabled<TFilter>() where TFilter : class => _disabled.GetValueOrDefault(typeof(TFilter)) == 0;
    }
}

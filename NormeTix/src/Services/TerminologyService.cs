/*
 * Builds an in-memory map from terminology keys to display text for one company, preferring that
 * company's active override of each active term over the term's default value. LoadTerminology
 * must complete before GetTerminology returns anything; until then, and for unknown keys, lookups
 * yield an empty string. A later load overwrites keys it finds again but keeps keys it no longer
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;

namespace NormeTix.Services
{
    public class TerminologyService : ITerminologyService
    {
        private readonly IReadableRepositoryAsync<Terminology> _terminologyRepository;
        private readonly IReadableRepositoryAsync<CompanyTerminology> _companyTerminologyRepository;

        /// <summary>
        /// Lives as long as the service, so entries from earlier loads stay in it.
        /// </summary>
        private readonly Dictionary<string, string> _terminology = new Dictionary<string, string>();

        private bool _loaded;

        public TerminologyService(IReadableRepositoryAsync<Terminology> terminologyRepository,
            IReadableRepositoryAsync<CompanyTerminology> companyTerminologyRepository)
        {
            _terminologyRepository = terminologyRepository;
            _companyTerminologyRepository = companyTerminologyRepository;
        }

        public async Task LoadTerminology(int companyID)
        {
            var terminology = await _terminologyRepository.WhereAsync(t => t.Status == (int)DatabaseValue.Status.Active);
            var companyTerminology = await _companyTerminologyRepository.WhereAsync(t =>
                t.CompanyID == companyID && t.Status == (int)DatabaseValue.Status.Active);
            
            foreach (var term in terminology)
            {
                // The first matching active company row wins; no row, or a null DisplayValue,
                // falls back to DefaultValue.
                var rep = companyTerminology.FirstOrDefault(t => t.TerminologyID == term._id)?.DisplayValue ?? term.DefaultValue;

                if (_terminology.ContainsKey(term.Key))
                {
                    _terminology[term.Key] = rep;
                }
                else
                {
                    _terminology.Add(term.Key, rep);

                }
            }
            _loaded = true;
        }

        public string GetTerminology(string key)
        {
            // Checking the key first avoids the indexer's KeyNotFoundException.
            if (!_loaded || !_terminology.ContainsKey(key))
            {
                return string.Empty;
            }

            return _terminology[key];
        }

    }
}

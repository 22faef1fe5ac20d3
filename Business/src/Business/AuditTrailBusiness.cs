/*
 * Searches and deletes audit trail records in a MongoDB collection, both using the same optional
 * criteria: a whole-day date range parsed from dd/MM/yyyy strings, plus exact matches on user,
 * controller and action. TimKiem returns one page of matches with the total count, and XoaDuLieu
 * removes every match and returns how many were deleted. Each method builds its own filter against
 * the repository created in the constructor.
 */
using DAL.Mongo;
using MongoDB.Driver;
using System;
using System.Linq;
using Business.CommonBusiness.MongoDB;
using Business.DTO;

namespace Business.Business
{
    public class AuditTrailBusiness
    {
        private MongoDbRepository<AUDIT_TRAIL> _repository;

        public AuditTrailBusiness()
        {
            _repository = new MongoDbRepository<AUDIT_TRAIL>();
        }

        public PagedList<AUDIT_TRAIL> TimKiem(string tuNgay, string toiNgay, string userName, string controllerName, string actionName, int pageNumber, int pageLength)
        {
            var filterBuilder = Builders<AUDIT_TRAIL>.Filter;
            var filter = filterBuilder.Empty;

            if (!String.IsNullOrEmpty(tuNgay))
            {
                // Plain assignment instead of &= works only because this is the first criterion
                // applied to the empty filter. ParseExact throws FormatException when the text
                // does not fit the pattern.
                filter = filterBuilder.Gte(x => x.TimeAccessed, DateTime.ParseExact(tuNgay, "dd/MM/yyyy", null));
            }
            if (!String.IsNullOrEmpty(toiNgay))
            {
                // Adding one day and using Lt makes the bound exclusive at the next midnight, so
                // every time on the toiNgay day itself still matches.
                filter &= filterBuilder.Lt(x => x.TimeAccessed, DateTime.ParseExact(toiNgay, "dd/MM/yyyy", null).AddDays(1));
            }
            if (!String.IsNullOrEmpty(userName))
            {
                filter &= filterBuilder.Eq(x => x.UserName, userName);
            }
            if (!String.IsNullOrEmpty(controllerName))
            {
                filter &= filterBuilder.Eq(x => x.ControllerName, controllerName);
            }
            if (!String.IsNullOrEmpty(actionName))
            {
                filter &= filterBuilder.Eq(x => x.ActionName, actionName);
            }

            // Only these properties are filled in the returned objects; any other AUDIT_TRAIL
            // members keep their default values.
            var queryAttributes = Builders<AUDIT_TRAIL>.Projection.Expression<AUDIT_TRAIL>(p => new AUDIT_TRAIL
            {
                ActionName = p.ActionName,
                ControllerName = p.ControllerName,
                FormVariables = p.FormVariables,
                Headers = p.Headers,
                HttpMethod = p.HttpMethod,
                Id = p.Id,
                IpAddress = p.IpAddress,
                RequestUrl = p.RequestUrl,
                TimeAccessed = p.TimeAccessed,
                UserName = p.UserName
            });
            // pageNumber is 1-based: page 3 with pageLength 20 skips 40 documents and takes the
            // next 20.
            var data = _repository.Collection.Find(filter).Project(queryAttributes)
                .Skip((pageNumber - 1) * pageLength).Limit(pageLength).ToList();
            // Counts with the same filter but no paging, so TotalItem is the full number of
            // matches rather than the size of this page.
            var total = _repository.Collection.Count(filter);
            return new PagedList<AUDIT_TRAIL>
            {
                DataList = data,
                PageNumber = pageNumber,
                PageSize = pageLength,
                TotalItem = (Int32)total
            };
        }

        public long XoaDuLieu(string tuNgay, string toiNgay, string userName, string controllerName, string actionName)
        {
            var filterBuilder = Builders<AUDIT_TRAIL>.Filter;
            var filter = filterBuilder.Empty;

            if (!String.IsNullOrEmpty(tuNgay))
            {
                filter = filterBuilder.Gte(x => x.TimeAccessed, DateTime.ParseExact(tuNgay, "dd/MM/yyyy", null));
            }
            if (!String.IsNullOrEmpty(toiNgay))
            {
                filter &= filterBuilder.Lt(x => x.TimeAccessed, DateTime.ParseExact(toiNgay, "dd/MM/yyyy", null).AddDays(1));
            }
            if (!String.IsNullOrEmpty(userName))
            {
                filter &= filterBuilder.Eq(x => x.UserName, userName);
            }
            if (!String.IsNullOrEmpty(controllerName))
            {
                filter &= filterBuilder.Eq(x => x.ControllerName, controllerName);
            }
            if (!String.IsNullOrEmpty(actionName))
            {
                filter &= filterBuilder.Eq(x => x.ActionName, actionName);
            }
            // If every argument is null or empty, the filter stays empty and every document in the
            // collection is deleted.
            return _repository.Collection.DeleteMany(filter).DeletedCount;
        }
    }
}

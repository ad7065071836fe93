/*
 * Passes mapping requests straight to an AutoMapper IMapper given at construction; a null mapper
 * throws ArgumentNullException.
 */
using AutoMapper;
using Castle.Core.Logging;
using System;

namespace Welmeno.CardManager.Services
{
    public class ObjectMappingService : IObjectMappingService
    {
        private readonly IMapper mapper;

        public ILogger Logger { get; set; }

        public ObjectMappingService(IMapper mapper)
        {
            this.Logger = NullLogger.Instance;

            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public TDestination Map<TSource, TDestination>(TSource source)
        {
            return mapper.Map<TSource, TDestination>(source);
        }

        /// <summary>
        /// Maps onto the given existing destination object instead of creating a new one and
        /// returns the mapped result.
        /// </summary>
        public TDestination Map<TSource, TDestination>(TSource source, TDestination destination)
        {
            return mapper.Map<TSource, TDestination>(source, destination);
        }
    }
}

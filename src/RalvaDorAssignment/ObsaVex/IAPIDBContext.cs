/*
 * Gives typed access to a MongoDB collection looked up by name.
 */
using Microsoft.EntityFrameworkCore;
using MongoDB.Driver;
using ObsaVex.Services;

namespace ObsaVex
{
    public interface IAPIDBContext
    {
        IMongoCollection<T> GetCollection<T>(String name);
    }
}

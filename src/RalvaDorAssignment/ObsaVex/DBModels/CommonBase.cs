/*
 * Shared base for stored entities: an Id of generic type, an active flag and a creation time.
 */
namespace ObsaVex.DBModels
{
    public class CommonBase<T>
    {
        public T Id { get; set; } = default!;
        public bool IsActive { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}

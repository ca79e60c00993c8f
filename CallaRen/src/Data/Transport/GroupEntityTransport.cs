/*
 * Maps a ThreeGroup to a GroupEntity, copying the id, name and first image URL and flattening the
 * author's name and avatar; a null Author throws.
 */
using CallaRen.Data.Entities;
using WCloud.Client.Models;

namespace CallaRen.Data.Transport
{
    public static class GroupEntityTransport
    {
        public static GroupEntity? ToEntity(this ThreeGroup group)
        {
            return new GroupEntity()
            {
                Id = group.Id,
                Name = group.Name,
                AuthorName = group.Author.Name,
                AuthorAvata = group.Author.Avatar,
                FirstImageUrl = group.FirstImageUrl
            };
        }
    }
}

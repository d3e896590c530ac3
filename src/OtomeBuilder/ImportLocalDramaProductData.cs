/*
 * Serializable product record: name, story and chapter ids, and integer Consumable, Ruby, Ticket
 * and ProductType values.
 */
using System;

namespace OtomeBuilder
{
    [Serializable]
    public class ImportLocalDramaProductData
    {
        public string Name;
        public int StoryId;
        public int ChapterId;
        public int Consumable;
        public int Ruby;
        public int Ticket;
        public int ProductType;
    }
}

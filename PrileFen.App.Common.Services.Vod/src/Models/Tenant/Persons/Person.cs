/*
 * Person record with names, birth and death data, a biography, external profile URLs and the
 * participant roles held.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Persons
{
    using System;
    using System.Collections.Generic;

    class Person
    {
        public string Id { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>
        /// Gender and the birth and death dates are nullable, so absent values stay null.
        /// </summary>
        public Gender? Gender { get; set; }

        public DateTime? Birthdate { get; set; }

        public string Birthplace { get; set; }

        public DateTime? DayOfDeath { get; set; }

        public string PlaceOfDeath { get; set; }

        public string Biography { get; set; }

        /// <summary>
        /// External profile links, held as plain URL strings.
        /// </summary>
        public string ImdbUrl { get; set; }

        public string TmdbUrl { get; set; }

        public string FilmportalUrl { get; set; }

        /// <summary>
        /// Role kinds this person has taken, as ParticipantKind values.
        /// </summary>
        public IEnumerable<ParticipantKind> ParticipantKinds { get; set; }
    }
}

/*
 * Declares a Refit call to the Viva endpoint that returns VivaChargeToken directly, without the
 * ApiResult wrapper.
 */
using Core.Data.DTO;
using Core.Data.DTO.Cards;
using System;
using System.Reactive;
using Refit;

namespace Core.Data.Network
{
    public interface IVivaApi
    {
        [Post("/chargetokens")]
        IObservable<VivaChargeToken> PostCardToViva(object card, [Header("Authorization")] string token);
    }
}

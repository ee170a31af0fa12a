/*
 * Serializable record of one purchase for revenue reporting, built from product ID, transaction
 * ID, price and currency.
 */
using System;
using UnityEngine;

[System.Serializable]
public struct RevenueData{
    public RevenueData(string _id, string _trans_id, double price, string currency){
        this.Price = price;
        // Each record counts as one unit; callers may change Quantity afterwards through its
        // public setter.
        this.Quantity = 1;
        this.Currency = currency; //iso без пробелов
        this.ProductID = _id;
        this.TransactionID = _trans_id;
    }
    public double Price{get; private set;}
    public int Quantity{get; set;}
    public string Currency{get; private set;}
    public string ProductID{get; set;}
    public string TransactionID{get; set;}
}

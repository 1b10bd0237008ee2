<%@ Page Language="C#" AutoEventWireup="true" Inherits="Includes_ExcelReport" %>

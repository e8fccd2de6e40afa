<?xml version="1.0" encoding="utf-8"?>
<template>
  <maintemplate>&lt;table class="udmDirectory"&gt;&lt;tr&gt;&lt;td&gt;[DATA]&lt;/td&gt;&lt;td&gt;[DATA]&lt;/td&gt;&lt;/tr&gt;&lt;/table&gt;</maintemplate>
  <usertemplate>&lt;div class="udmUser"&gt;&lt;b&gt;[Display Name]&lt;/b&gt; ([User Name])&lt;br /&gt;[Email]&lt;br /&gt;[City]&lt;/div&gt;</usertemplate>
  <_detailPageField>-1</_detailPageField>
  <_vcardField>-1</_vcardField>
  <_formatEmail>true</_formatEmail>
</template>

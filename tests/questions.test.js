// questions.js in Chromium on the example site: the skip pattern and the mask of the sample module.
const assert = require('node:assert');
const { chromium } = require('playwright-core');

(async () => {
  const browser = await chromium.launch({
    executablePath: '/usr/bin/chromium',
    args: ['--no-sandbox', '--disable-gpu', '--disable-background-networking', '--disable-component-update', '--disable-sync'],
  });
  try {
    const page = await browser.newPage();
    await page.goto(process.argv[2] + 'Default.aspx?mid=1');
    // "Yes" (rid 1) shows question 2, which stays hidden while it is unchecked.
    assert.strictEqual(await page.isVisible('#q2'), false);
    await page.check('input[data-rid="1"]');
    assert.strictEqual(await page.isVisible('#q2'), true);
    await page.check('input[data-rid="2"]');
    assert.strictEqual(await page.isVisible('#q2'), false);
    // Response 7 takes the mask (999) 999-9999.
    await page.click('input[data-rid="7"]');
    // The plugin writes the placeholder and sets the caret a moment after focus.
    await page.waitForFunction(() => document.querySelector('input[data-rid="7"]').value === '(___) ___-____');
    await page.keyboard.type('5551234567');
    assert.strictEqual(await page.inputValue('input[data-rid="7"]'), '(555) 123-4567');
    console.log('questions.js: skip pattern and mask work');
  } finally {
    await browser.close();
  }
})().catch((e) => { console.error(e); process.exit(1); });
